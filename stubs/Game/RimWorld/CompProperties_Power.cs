// Stand-in for the host game's power comp properties (CompProperties_Power).
using Verse;

namespace RimWorld
{
    public partial class CompProperties_Power : CompProperties
    {
        public float basePowerConsumption;
        public CompProperties_Power() { compClass = typeof(CompPowerTrader); }
    }
}
