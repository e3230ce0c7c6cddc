/*
 * Holds the excluded material defNames in memory, seeded from the settings list on first use. Any
 * change that really alters the set copies it back into settings and saves to disk. If Settings is
 * still null at first use, the set starts empty and Persist does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace Quartermaster
{
    /// <summary>Material def names the player has excluded, persisted in the mod settings.</summary>
    public static class MaterialExclusionManager
    {
        private static HashSet<string> _set;

        /// <summary>
        /// Seeded only once; later direct edits to the settings list are not reread.
        /// </summary>
        private static HashSet<string> Set => _set ??= QuartermasterMod.Settings?.excludedMaterialDefNames != null
            ? new HashSet<string>(QuartermasterMod.Settings.excludedMaterialDefNames)
            : new HashSet<string>();

        public static int Count => Set.Count;
        /// <summary>
        /// Returns a new copy, so callers cannot change the set through it.
        /// </summary>
        public static IReadOnlyCollection<string> Excluded => Set.ToList();

        public static bool IsExcluded(string defName) => defName != null && Set.Contains(defName);
        public static bool IsExcluded(ThingDef def) => def != null && Set.Contains(def.defName);

        public static void SetExcluded(IEnumerable<string> defNames, bool excluded)
        {
            if (defNames == null) return;
            bool changed = false;
            foreach (string def in defNames)
            {
                if (def == null) continue;
                // Add and Remove return true only on a real change, so duplicate or absent names
                // cause no save.
                changed |= excluded ? Set.Add(def) : Set.Remove(def);
            }
            if (changed) Persist();
        }

        public static void ClearAll()
        {
            if (Set.Count == 0) return;
            Set.Clear();
            Persist();
        }

        private static void Persist()
        {
            var s = QuartermasterMod.Settings;
            if (s == null) return;
            s.excludedMaterialDefNames = Set.ToList();
            QuartermasterMod.Save();
        }
    }
}
