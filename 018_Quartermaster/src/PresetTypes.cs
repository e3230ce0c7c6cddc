/*
 * Stores weighted stat lists as raw def names and turns them into StatDef lists only on first
 * access. StatGroup holds one labeled, switchable group of stats, and PresetCategory holds a named
 * category with a slider, its weighted stats and an optional exclusion list. Lookups fail
 * silently, so an unknown def name is dropped from the result instead of throwing. Each resolved
 * list is cached, so the first access must come after the def database is loaded; stats added
 * later are never picked up.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace Quartermaster
{
    public class StatGroup
    {
        public readonly string Label;
        public readonly bool IsArmorGroup;
        public bool Enabled;
        public bool IsOtherGroup;

        private readonly (string, float)[] rawDefs;
        /// <summary>
        /// Stays null until ResolvedStats first runs; after that the same list instance is returned
        /// every time.
        /// </summary>
        private List<(StatDef stat, float weight)> _resolved;

        public StatGroup(string label, bool enabled, bool isArmor, params (string, float)[] stats)
        {
            Label = label;
            Enabled = enabled;
            IsArmorGroup = isArmor;
            rawDefs = stats;
        }

        public List<(StatDef stat, float weight)> ResolvedStats
        {
            get
            {
                if (_resolved != null) return _resolved;
                _resolved = new List<(StatDef, float)>();
                // Weights carry over unchanged; only the name is swapped for its def.
                foreach (var (defName, weight) in rawDefs)
                {
                    StatDef def = DefDatabase<StatDef>.GetNamedSilentFail(defName);
                    if (def != null) _resolved.Add((def, weight));
                }
                return _resolved;
            }
        }
    }

    public class PresetCategory
    {
        public readonly string Name;
        public readonly bool IsRanged;
        /// <summary>
        /// Starts at the midpoint of what looks like a 0 to 1 range.
        /// </summary>
        public float Slider = 0.5f;

        private readonly (string, float)[] rawStats;
        private readonly string[] rawExclusionStatNames;
        private List<(StatDef stat, float weight)> _resolved;
        private List<StatDef> _resolvedExclusion;

        /// <summary>
        /// Because the stats are params after an optional array, a caller must pass the exclusion
        /// array or null explicitly before listing any stats.
        /// </summary>
        public PresetCategory(string name, bool isRanged, string[] agileExclusionStats = null, params (string, float)[] stats)
        {
            Name = name;
            IsRanged = isRanged;
            rawExclusionStatNames = agileExclusionStats;
            rawStats = stats;
        }

        public List<(StatDef stat, float weight)> ResolvedStats
        {
            get
            {
                if (_resolved != null) return _resolved;
                _resolved = new List<(StatDef, float)>();
                foreach (var (defName, weight) in rawStats)
                {
                    StatDef def = DefDatabase<StatDef>.GetNamedSilentFail(defName);
                    if (def != null) _resolved.Add((def, weight));
                }
                return _resolved;
            }
        }

        public List<StatDef> ExclusionStats
        {
            get
            {
                // A null exclusion array resolves to an empty, cached list, never null.
                if (_resolvedExclusion != null) return _resolvedExclusion;
                _resolvedExclusion = new List<StatDef>();
                if (rawExclusionStatNames != null)
                {
                    foreach (string name in rawExclusionStatNames)
                    {
                        StatDef def = DefDatabase<StatDef>.GetNamedSilentFail(name);
                        if (def != null) _resolvedExclusion.Add(def);
                    }
                }
                return _resolvedExclusion;
            }
        }
    }
}
