// Stand-in for the refinery mod's refinery (Rimefeller.CompRefinery): refines its stored oil while the map's console is manned.
using UnityEngine;
using Verse;

namespace Rimefeller
{
    public class CompRefinery : ThingComp
    {
        public const float RefinedPerTick = 1f;
        public float storedOil = 100f;
        public float refined;

        public override void CompTick()
        {
            MapComponent_Rimefeller net = parent.Map.GetComponent<MapComponent_Rimefeller>();
            Building_RefineryConsole console = net.Console;
            if (console != null && console.Manned)
            {
                float amount = Mathf.Min(storedOil, RefinedPerTick);
                storedOil -= amount;
                refined += amount;
            }
        }
    }
}
