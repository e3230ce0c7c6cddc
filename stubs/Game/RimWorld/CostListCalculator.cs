// Stand-in for the host game's CostListCalculator: what a building costs to make.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public static partial class CostListCalculator
    {
        public static List<ThingDefCountClass> CostListAdjusted(this BuildableDef entDef, ThingDef stuff, bool errorOnNullStuff = true) => (entDef as ThingDef)?.costList ?? new List<ThingDefCountClass>();
    }
}
