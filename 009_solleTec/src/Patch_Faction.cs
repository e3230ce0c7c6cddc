/*
 * Scales every goodwill change between factions by the multiplier from
 * KUKKOLO_DuressRequest.RancorEffect before the original method applies it.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using System;
using System.Reflection.Emit;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;

namespace solleTec
{
    [HarmonyPatch(typeof(Faction))]
    class Patch_Faction
    {
        [HarmonyPrefix]
        [HarmonyPriority(int.MaxValue)]
        [HarmonyPatch(typeof(Faction), "TryAffectGoodwillWith")]
        static void TryAffectGoodwillWith_Prefix(Faction other, ref int goodwillChange, HistoryEventDef reason, Faction __instance)
        {
            try
            {
                float dischargeRate = KUKKOLO_DuressRequest.RancorEffect(other, goodwillChange, reason, __instance);
                            // The cast truncates toward zero: with a multiplier of 0.5, a change
                            // of 7 becomes 3 and a change of -7 becomes -3.
                            goodwillChange = (int)(goodwillChange * dischargeRate);
            }
            catch (Exception ex)
            {
                // On failure goodwillChange keeps whatever value it held and the original still
                // runs.
                Log.Warning(" threw exception in Patch_Faction.TryAffectGoodwillWith " + ex.ToString());
            }
        }
    }
}
