/*
 * Keeps two lookup tables from projectile ThingDefs and from DamageDefs to the effect lists of the
 * BlastMatchDefs that name them, plus every ThingDef comp-properties object that implements
 * IEffectDefLink. The static constructor fills all three on first use. DefReloader and ForgeInit
 * call BuildThingDefCache and RebuildCache again, in that order, after defs or comps change. Each
 * rebuild clears its collections first, so stale entries never survive.
 */
using System.Collections.Generic;
using Verse;

namespace Blues {

    public static class BlastCache {

        /// <summary>
        /// The value is the match def's own effectDefs list, assigned by reference and not copied.
        /// </summary>
        public static readonly Dictionary<ThingDef, List<SingleTakeDef>> projectiles = new Dictionary<ThingDef, List<SingleTakeDef>>();
        public static readonly Dictionary<DamageDef, List<SingleTakeDef>> explosions = new Dictionary<DamageDef, List<SingleTakeDef>>();
        /// <summary>
        /// Comp-properties objects from ThingDef.comps, kept so a reload can repoint each one at a
        /// new SingleTakeDef.
        /// </summary>
        public static readonly List<IEffectDefLink> effectLinks = new List<IEffectDefLink>();

        static BlastCache() {
            BuildThingDefCache();
            RebuildCache();
        }

        public static void BuildThingDefCache() {
            effectLinks.Clear();
            foreach (ThingDef def in DefDatabase<ThingDef>.AllDefsListForReading) {
                if (def.comps.NullOrEmpty()) continue;

                foreach (CompProperties comp in def.comps) {
                    if (comp is IEffectDefLink link)
                        effectLinks.Add(link);
                }
            }
        }

        public static void RebuildCache() {
            projectiles.Clear();
            explosions.Clear();

            foreach (BlastMatchDef matchDef in DefDatabase<BlastMatchDef>.AllDefs) {
                // A match with no effects adds no keys, so neither table ever maps to a null or
                // empty list.
                if (matchDef.effectDefs.NullOrEmpty()) continue;

                if (!matchDef.projectileDefs.NullOrEmpty()) {
                    foreach (ThingDef def in matchDef.projectileDefs) {
                        // The indexer overwrites, so a def named by several matches keeps the list
                        // of the last match in DefDatabase order.
                        projectiles[def] = matchDef.effectDefs;
                    }
                }

                if (!matchDef.damageDefs.NullOrEmpty()) {
                    foreach (DamageDef def in matchDef.damageDefs) {
                        explosions[def] = matchDef.effectDefs;
                    }
                }
            }
        }
    }
}
