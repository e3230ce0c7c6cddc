// Stand-in for the host game's stuff properties (StuffProperties, StuffCategoryDef): stat factors and offsets of a material.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class StuffProperties
    {
        public List<StuffCategoryDef> categories = new List<StuffCategoryDef>();
        public List<StatModifier> statFactors;
        public List<StatModifier> statOffsets;
        public bool CanMake(BuildableDef t) => t is ThingDef td && td.stuffCategories != null && categories.Any(c => td.stuffCategories.Contains(c));
    }

    public partial class StuffCategoryDef : Def { }
}
