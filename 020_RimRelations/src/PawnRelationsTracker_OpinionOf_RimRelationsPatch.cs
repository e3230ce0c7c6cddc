/*
 * Adjusts the vanilla opinion one player-relation pawn holds of another by a small offset taken
 * from their stored bond profile. It reads the tracker's private pawn field by reflection and
 * looks up the pair in the shared component. It leaves the result unchanged when blending is
 * suppressed or disabled, or when a pawn or profile is missing.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace RimRelations
{
    [HarmonyPatch(typeof(Pawn_RelationsTracker), nameof(Pawn_RelationsTracker.OpinionOf))]
    public static class PawnRelationsTracker_OpinionOf_RimRelationsPatch
    {
        /// <summary>
        /// Resolved once; if the field is not found it is null, and the postfix then returns early.
        /// </summary>
        private static readonly FieldInfo PawnField = AccessTools.Field(typeof(Pawn_RelationsTracker), "pawn");

        public static void Postfix(Pawn_RelationsTracker __instance, Pawn other, ref int __result)
        {
            if (RimRelationsUtility.SuppressVanillaOpinionBlend ||
                !RimRelationsSettingsUtility.Settings.EnableVanillaOpinionBlend)
            {
                return;
            }

            Pawn pawn = PawnField?.GetValue(__instance) as Pawn;
            // Self-opinion and pawns outside player relations keep the vanilla value.
            if (pawn == null || other == null || pawn == other || !RimRelationsUtility.IsPlayerRelationPawn(pawn) || !RimRelationsUtility.IsPlayerRelationPawn(other))
            {
                return;
            }

            RimRelationsComponent component = RimRelationsUtility.Component;
            if (component == null)
            {
                return;
            }

            var profile = component.TryGet(pawn, other);
            if (profile == null)
            {
                return;
            }

            int offset = VanillaOpinionOffset(profile);
            if (offset != 0)
            {
                // Keeps the blended opinion inside -100..100.
                __result = Mathf.Clamp(__result + offset, -100, 100);
            }
        }

        private static int VanillaOpinionOffset(BondProfile profile)
        {
            // Example: Trust 50 and HiddenResentment 20 give 4 - 1.6 = 2.4.
            float offset = profile.Trust * 0.08f
                           + profile.ProfessionalRespect * 0.03f
                           + profile.SecretAdmiration * 0.04f
                           + profile.Protection * 0.03f
                           - profile.Rivalry * 0.05f
                           - profile.HiddenResentment * 0.08f;
            // Clamped to ±8 before rounding, so 2.4 becomes 2 and 12 becomes 8.
            return Mathf.RoundToInt(Mathf.Clamp(offset, -8f, 8f));
        }
    }
}
