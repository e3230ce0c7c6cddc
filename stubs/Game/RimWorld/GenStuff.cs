// Stand-in for the host game's stuff helper (GenStuff): the first stuff a def can be made of.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public static partial class GenStuff
    {
        public static ThingDef DefaultStuffFor(BuildableDef bd)
        {
            if (!(bd is ThingDef td) || !td.MadeFromStuff) return null;
            return DefDatabase<ThingDef>.AllDefs.FirstOrDefault(d => d.IsStuff && d.stuffProps.CanMake(td));
        }
        public static IEnumerable<ThingDef> AllowedStuffsFor(BuildableDef td) =>
            DefDatabase<ThingDef>.AllDefs.Where(d => d.IsStuff && d.stuffProps.CanMake(td));
    }
}
