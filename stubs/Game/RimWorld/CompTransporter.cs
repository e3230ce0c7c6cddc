// Stand-in for the host game's CompTransporter: a pod's load.
using Verse;

namespace RimWorld
{
    public partial class CompTransporter : ThingComp
    {
        public ThingOwner innerContainer = new ThingOwner();
    }
}
