/*
 * Runs as a Harmony postfix after DamageWorker_AddInjury.ApplyDamageToPart, re-checking
 * organ-failure state for pawns that are living, spawned or held on a map, humanlike and not
 * shamblers. It first removes failure hediffs whose capacity is covered by active external
 * support, then runs the heart, respiratory, renal and liver bridge checks in that fixed order.
 */
using System;
using HarmonyLib;
using MIFB.Utilities;
using Verse;

namespace MIFB.Patches
{
    [HarmonyPatch(typeof(DamageWorker_AddInjury), "ApplyDamageToPart", new Type[] { typeof(DamageInfo), typeof(Pawn), typeof(DamageWorker.DamageResult) })]
    public static class Patch_DamageWorker_AddInjury_ApplyDamageToPart
    {
        public static void Postfix(DamageInfo dinfo, Pawn pawn, DamageWorker.DamageResult result)
        {
            if (pawn == null || pawn.Destroyed || pawn.Dead || pawn.MapHeld == null || pawn.mindState == null
                || pawn.RaceProps == null || !pawn.RaceProps.Humanlike || pawn.IsShambler)
            {
                return;
            }

            LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
            BridgeHediffUtility.EnsureHeartBridgeIfMissingOrSevere(pawn);
            BridgeHediffUtility.EnsureRespiratoryFailureFromCurrentStatus(pawn);
            BridgeHediffUtility.EnsureRenalFailureFromCurrentStatus(pawn);
            BridgeHediffUtility.EnsureLiverFailureFromCurrentStatus(pawn);
        }
    }
}
