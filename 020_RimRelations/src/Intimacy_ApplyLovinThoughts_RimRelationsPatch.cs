/*
 * Attaches a postfix to ApplyLovinThoughts on a type looked up by name, so that each call records
 * a shared intimacy event for the two pawns. If the type, the two-Pawn method or the postfix
 * cannot be resolved, TryPatch returns without patching anything.
 */
using System;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace RimRelations
{
    public static class Intimacy_ApplyLovinThoughts_RimRelationsPatch
    {
        public static void TryPatch(Harmony harmony)
        {
            Type sexUtilitiesType = AccessTools.TypeByName("LoveyDoveySexWithEuterpe.SexUtilities");
            if (sexUtilitiesType == null)
            {
                return;
            }

            MethodInfo original = AccessTools.Method(sexUtilitiesType, "ApplyLovinThoughts", new[] { typeof(Pawn), typeof(Pawn) });
            MethodInfo postfix = AccessTools.Method(typeof(Intimacy_ApplyLovinThoughts_RimRelationsPatch), "Postfix");
            if (original == null || postfix == null)
            {
                return;
            }

            harmony.Patch(original, postfix: new HarmonyMethod(postfix));
        }

        /// <summary>
        /// Harmony binds postfix parameters by name, so these names must match the original
        /// method's parameter names.
        /// </summary>
        public static void Postfix(Pawn pawn, Pawn partner)
        {
            RimRelationsUtility.RecordSharedIntimacyEvent(pawn, partner);
        }
    }
}
