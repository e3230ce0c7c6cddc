// Stand-in for the host game's temperature-controlling buildings (Building_TempControl): its power and temperature comps.
using Verse;

namespace RimWorld
{
    public partial class Building_TempControl : Building
    {
        public CompTempControl compTempControl;
        public CompPowerTrader compPowerTrader;
        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            compTempControl = GetComp<CompTempControl>();
            compPowerTrader = GetComp<CompPowerTrader>();
        }
    }
}
