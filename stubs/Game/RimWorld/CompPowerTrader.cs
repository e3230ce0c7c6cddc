// Stand-in for the host game's powered comp (CompPowerTrader).
using Verse;

namespace RimWorld
{
    public partial class CompPowerTrader : ThingComp
    {
        public bool PowerOn { get; set; } = true;
        public float PowerOutput { get; set; }
        public CompProperties_Power Props => (CompProperties_Power)props;
    }
}
