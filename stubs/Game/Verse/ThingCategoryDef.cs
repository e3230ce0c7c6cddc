// Stand-in for the host game's thing categories (ThingCategoryDef): a tree by parent, holding the defs that name it.
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class ThingCategoryDef : Def
    {
        public ThingCategoryDef parent;
        public bool IsDescendantOf(ThingCategoryDef other) { for (ThingCategoryDef c = parent; c != null; c = c.parent) if (c == other) return true; return false; }
        public IEnumerable<ThingDef> DescendantThingDefs => DefDatabase<ThingDef>.AllDefs.Where(d => d.thingCategories != null && d.thingCategories.Any(c => c == this || c != null && c.IsDescendantOf(this)));
    }
}
