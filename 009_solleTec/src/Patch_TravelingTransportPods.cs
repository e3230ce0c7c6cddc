/*
 * Before traveling pods arrive with no arrival action, scans every pawn in the pods through the
 * private "pods" field, read by reflection. If a pawn is the hostile-faction accepter of any
 * "KUKKOLO_DuressRequest" quest, regardless of quest state, it sets the shared flag.
 * Patch_Messages reads that flag to drop the following contents-lost message.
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
    [HarmonyPatch(typeof(TravelingTransportPods))]
    internal class Patch_TravelingTransportPods
    {
        /// <summary>
        /// Set here, then cleared by Patch_Messages once it suppresses a matching message.
        /// </summary>
        internal static bool messageSkipFlag = false;

        [HarmonyPrefix]
        [HarmonyPriority(int.MaxValue)]
        [HarmonyPatch(typeof(TravelingTransportPods), "Arrived")]
        static void Arrived_Prefix(TransportPodsArrivalAction ___arrivalAction, ref TravelingTransportPods __instance)
        {
            try
            {
                // A null arrival action is the case where pod contents are lost on arrival.
                if (___arrivalAction == null)
                {
                    List<ActiveDropPodInfo> pods = AccessTools.Field(typeof(TravelingTransportPods), "pods").GetValue(__instance) as List<ActiveDropPodInfo>;
                    if (pods != null)
                    {
                        for (int i = 0; i < pods.Count; i++)
                        {
                            for (int i2 = 0; i2 < pods[i].innerContainer.Count; i2++)
                            {
                                if (pods[i].innerContainer[i2] is Pawn pawn)
                                {
                                    // Unlike the other patches, quests are not filtered to the
                                    // ongoing state here.
                                    foreach (Quest q in from x in Find.QuestManager.QuestsListForReading
                                                        where x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest"
                                                        select x)
                                    {
                                        if (q != null && q.AccepterPawn != null && q.AccepterPawn.Faction != null && !q.AccepterPawn.Faction.IsPlayer && q.AccepterPawn.Faction.HostileTo(Faction.OfPlayer) && pawn == q.AccepterPawn)
                                        {
                                            messageSkipFlag = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only; the original Arrived still runs.
                Log.Warning(" threw exception in Patch_TravelingTransportPods.Arrived_Prefix " + ex.ToString());
            }
        }
    }
}
