// Stand-in for the host game's ThingFilter: a set of allowed thing defs, from listed defs and categories.
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class ThingFilter
    {
        public List<ThingDef> thingDefs;
        public List<ThingCategoryDef> categories;
        private HashSet<ThingDef> allowedDefs;
        private HashSet<ThingDef> Allowed
        {
            get
            {
                if (allowedDefs != null) return allowedDefs;
                allowedDefs = new HashSet<ThingDef>();
                if (thingDefs != null) foreach (ThingDef d in thingDefs) if (d != null) allowedDefs.Add(d);
                if (categories != null) foreach (ThingCategoryDef c in categories) foreach (ThingDef d in c.DescendantThingDefs) allowedDefs.Add(d);
                return allowedDefs;
            }
        }
        public IEnumerable<ThingDef> AllowedThingDefs => Allowed;
        public int AllowedDefCount => Allowed.Count;
        public string Summary => string.Join(", ", Allowed.Select(d => d.label));
        public bool Allows(ThingDef def) => def != null && Allowed.Contains(def);
        public bool Allows(Thing t) => t != null && Allows(t.def);
        /// <summary>
        /// Always false in this stub; the game checks the def against the filter's special filters.
        /// </summary>
        public bool IsAlwaysDisallowedDueToSpecialFilters(ThingDef def) => false;
        public void SetAllow(ThingDef def, bool allow) { if (allow) Allowed.Add(def); else Allowed.Remove(def); }
        public void SetDisallowAll() => Allowed.Clear();
    }
}
