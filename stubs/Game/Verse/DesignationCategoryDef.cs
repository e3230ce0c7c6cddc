// Stand-in for the host game's build menu categories (DesignationCategoryDef): the buildable defs listed under a category.
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class DesignationCategoryDef : Def
    {
        private readonly List<BuildableDef> resolvedDesignators = new List<BuildableDef>();
        private bool cacheDirty = true;
        /// <summary>The buildable defs the menu shows under this category, as last resolved.</summary>
        public IEnumerable<BuildableDef> AllResolvedDesignators => resolvedDesignators;
        public void DirtyCache() { cacheDirty = true; }
        private void ResolveDesignators()
        {
            resolvedDesignators.Clear();
            resolvedDesignators.AddRange(DefDatabase<BuildableDef>.AllDefs.Where(d => d.designationCategory == this));
            cacheDirty = false;
        }
        public override void ResolveReferences() { ResolveDesignators(); }
    }
}
