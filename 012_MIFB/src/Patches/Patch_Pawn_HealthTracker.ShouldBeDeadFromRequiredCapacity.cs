/*
 * Harmony postfix on the health tracker's required-capacity death check. When the game names a
 * capacity that should kill the pawn and DeathInterceptionUtility allows it, a bridge hediff for
 * that capacity is ensured.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using MIFB.Utilities;

namespace MIFB.Patches
{
    [HarmonyPatch(typeof(Pawn_HealthTracker), nameof(Pawn_HealthTracker.ShouldBeDeadFromRequiredCapacity))]
    public static class Patch_Pawn_HealthTracker_ShouldBeDeadFromRequiredCapacity
    {
        public static void Postfix(Pawn ___pawn, ref PawnCapacityDef __result)
        {
            if (__result == null || ___pawn == null)
            {
                return;
            }

            if (!DeathInterceptionUtility.CanSuppressRequiredCapacityDeath(___pawn, __result))
            {
                return;
            }

            DeathInterceptionUtility.EnsureBridgeForRequiredCapacityDeath(___pawn, __result);
            // Clearing the result tells the caller that no capacity requires death this time.
            __result = null;
        }
    }
}
