/*
 * Harmony prefix on ThoughtUtility.NullifyingTrait that returns null, without running the
 * original, when the thought def, the pawn, its story or its traits are missing. Otherwise it
 * removes null entries from the def's nullifyingTraits and nullifyingTraitDegrees lists in place,
 * then lets the original run.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Linq;
using Verse;

namespace solleTec
{
    [HarmonyPatch(typeof(ThoughtUtility))]

    class Patch_ThoughtUtility
    {
        [HarmonyPrefix]
        [HarmonyPriority(int.MaxValue)]
        [HarmonyPatch(typeof(ThoughtUtility), "NullifyingTrait")]
        private static bool NullifyingTrait_Prefix(ThoughtDef def, Pawn pawn, ref Trait __result)
        {
            // An exception during the cleanup is logged as a warning, and the original still runs.
            try {
                if(def == null || pawn == null || pawn.story == null || pawn.story.traits == null)
                {
                    __result = null;
                    return false;
                }
                if (def.nullifyingTraits != null && def.nullifyingTraits.Any(x => x == null))
                {
                    // These lists belong to the shared ThoughtDef, so the removal lasts for every
                    // later call and for every pawn.
                    def.nullifyingTraits.RemoveAll(x => x == null);
                }
                if (def.nullifyingTraitDegrees != null && def.nullifyingTraitDegrees.Any(x => x == null))
                {
                    def.nullifyingTraitDegrees.RemoveAll(x => x == null);
                }
            }
            catch (Exception e)
            {
                Log.Warning(" threw exception in Patch_ThoughtUtility.NullifyingTrait_Prefix " + e.ToString());
            }
            return true;
        }
    }
}
