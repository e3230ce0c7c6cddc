// Stand-in for the host game's on/off switch comp (CompFlickable).
using Verse;

namespace RimWorld
{
    public partial class CompFlickable : ThingComp
    {
        public bool SwitchIsOn { get; set; } = true;
    }
}
