// Stand-in for the host game's temperature control comp (CompTempControl, CompProperties_TempControl).
using Verse;

namespace RimWorld
{
    public partial class CompProperties_TempControl : CompProperties
    {
        public float energyPerSecond = 12f;
        public float defaultTargetTemperature = 21f;
        public float lowPowerConsumptionFactor = 0.1f;
        public CompProperties_TempControl() { compClass = typeof(CompTempControl); }
    }

    public partial class CompTempControl : ThingComp
    {
        public float targetTemperature = -99999f;
        public bool operatingAtHighPower;
        public CompProperties_TempControl Props => (CompProperties_TempControl)props;
        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
            if (targetTemperature < -2000f) targetTemperature = Props.defaultTargetTemperature;
        }
    }
}
