// Stand-in for the host game's CompTransporter: a pod's load.
using Verse;

namespace RimWorld
{
    public partial class CompTransporter : ThingComp, IThingHolder
    {
        public ThingOwner innerContainer;
        public CompTransporter() { innerContainer = new ThingOwner(this); }
    }
}
