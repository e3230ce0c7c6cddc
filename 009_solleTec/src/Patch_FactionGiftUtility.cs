/*
 * Adjusts the goodwill that gifts earn. The post-processing postfix blocks positive gift goodwill
 * for factions tied to an ongoing duress quest or to a recapture-ready loser entry. The two
 * GetGoodwillChange postfixes act on factions whose def name is a key in rancorTermsDictionary.
 * They scale positive gift goodwill by the RancorEffect multiplier and keep it at one or more when
 * player goodwill is below -75.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;

namespace solleTec
{
    [HarmonyPatch(typeof(FactionGiftUtility))]
    class Patch_FactionGiftUtility
    {
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(FactionGiftUtility), "PostProcessedGoodwillChange")]
        static void PostProcessedGoodwillChange_Postfix(float goodwillChange, Faction theirFaction, ref int __result)
        {
            // Zero or negative results are left as they are.
            if (__result > 0)
            {
				foreach (Quest q in from x in Find.QuestManager.QuestsListForReading
									where x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing
									select x)
                {
                    // A faction whose accepter pawn holds an ongoing duress quest while hostile
                    // gains nothing from gifts; the first match ends the method.
                    if (q != null && q.AccepterPawn != null && q.AccepterPawn.Faction != null && !q.AccepterPawn.Faction.IsPlayer && q.AccepterPawn.Faction.HostileTo(Faction.OfPlayer) && q.AccepterPawn.Faction == theirFaction)
                    {
                        __result = 0;
                        return;
                    }
                }

				// Also blocks gift goodwill for the origin faction of any loser catalog entry
				// marked readyRecapture.
				foreach (var y in from x in LoserCatalog.loserDictionary.Values where x.readyRecapture select x)
				{
					if (y.origin == theirFaction)
                    {
                        __result = 0;
                        return;
                    }
				}
			}

		}

        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(FactionGiftUtility), "GetGoodwillChange", new Type[] {typeof(IEnumerable<IThingHolder>), typeof(Settlement)})]
        static void GetGoodwillChange_Postfix(IEnumerable<IThingHolder> pods, Settlement giveTo, ref int __result)
        {
            if (__result > 0 && pods != null && giveTo != null && giveTo.Faction != null && giveTo.Faction.def != null && KUKKOLO_DuressRequest.rancorTermsDictionary.ContainsKey(giveTo.Faction.def.defName))
            {
                // Only the first holder is inspected, to decide whether the gift comes from the
                // player.
                IThingHolder thingHolder = pods.FirstOrDefault();
                if (thingHolder is ThingComp)
                {
                   ThingComp pod = (ThingComp)thingHolder;
                    // A comp-based holder counts as the player's when its parent thing belongs to
                    // the player faction.
                    if (pod.parent != null && pod.parent.Faction != null && pod.parent.Faction.IsPlayer)
                    {
                        float dischargeRate = KUKKOLO_DuressRequest.RancorEffect(giveTo.Faction, __result, HistoryEventDefOf.GaveGift, Faction.OfPlayer);
                        // With goodwill below -75 the floor keeps a gift from earning nothing: 3 ×
                        // 0.2 = 0.6 truncates to 0, then Math.Max lifts it to 1.
                        if (giveTo.Faction.PlayerGoodwill < -75)
                        {
                            __result = Math.Max((int)(__result * dischargeRate),1);
                        }
                        else __result = (int)(__result * dischargeRate);
                    }
                }
                else if (thingHolder != null && thingHolder.GetDirectlyHeldThings() != null && thingHolder.GetDirectlyHeldThings().Any && thingHolder.GetDirectlyHeldThings()[0] != null && thingHolder.GetDirectlyHeldThings()[0].Faction!= null && thingHolder.GetDirectlyHeldThings()[0].Faction.IsPlayer)
                {
                    float dischargeRate = KUKKOLO_DuressRequest.RancorEffect(giveTo.Faction, __result, HistoryEventDefOf.GaveGift, Faction.OfPlayer);
                    if (giveTo.Faction.PlayerGoodwill < -75)
                    {
                        __result = Math.Max((int)(__result * dischargeRate), 1);
                    }
                    else __result = (int)(__result * dischargeRate);
                }
            }
        }

        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(FactionGiftUtility), "GetGoodwillChange", new Type[] { typeof(List<Tradeable>), typeof(Faction) })]
        static void GetGoodwillChange_Postfix2(List<Tradeable> tradeables, Faction theirFaction, ref int __result)
        {
            // The same scaling for trade-screen gifts, applied without checking who owns the
            // items.
            if (__result > 0 && tradeables != null && theirFaction != null && theirFaction.def != null && KUKKOLO_DuressRequest.rancorTermsDictionary.ContainsKey(theirFaction.def.defName))
            {              
                        float dischargeRate = KUKKOLO_DuressRequest.RancorEffect(theirFaction, __result, HistoryEventDefOf.GaveGift, Faction.OfPlayer);
                if (theirFaction.PlayerGoodwill < -75)
                {
                    __result = Math.Max((int)(__result * dischargeRate), 1);
                }
                else __result = (int)(__result * dischargeRate);
             }
        }
    }        
}
