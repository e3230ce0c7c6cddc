// Stand-in for the host game's fuel comp (CompRefuelable, CompProperties_Refuelable): fuel starts full.
using Verse;

namespace RimWorld
{
    public partial class CompProperties_Refuelable : CompProperties
    {
        public float fuelCapacity = 2f;
        public CompProperties_Refuelable() { compClass = typeof(CompRefuelable); }
    }

    public partial class CompRefuelable : ThingComp
    {
        private float fuel = -1f;
        public CompProperties_Refuelable Props => (CompProperties_Refuelable)props;
        public float Fuel => fuel;
        public bool HasFuel => fuel > 0f;
        /// <summary>
        /// Starts full here; the game multiplies capacity by an initial fuel percent.
        /// </summary>
        public override void Initialize(CompProperties props) { base.Initialize(props); fuel = Props.fuelCapacity; }
        public void ConsumeFuel(float amount) { fuel = System.Math.Max(0f, fuel - amount); }
    }
}
