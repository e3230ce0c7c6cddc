/*
 * Lets transport pods deliver hostile-faction prisoners tied to duress-request quests. The
 * float-menu postfix rebuilds a shared static cache at most once every 250 ticks. The cache holds
 * the prisoners loaded in the launching group who accepted an ongoing "KUKKOLO_DuressRequest"
 * quest, plus the settlement tiles of the first one's faction. For those tiles it relabels the
 * contents-lost option. The launch prefix reads the same cache, so it only acts when a float menu
 * was built recently. On a matching launch it calls Surrender for each qualifying quest before the
 * original launch runs.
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
    [HarmonyPatch(typeof(CompLaunchable))]
    class Patch_CompLaunchable
    {
        /// <summary>
        /// Prisoners that passed the quest checks in the last cache rebuild; only element 0 decides
        /// which faction's tiles are cached.
        /// </summary>
        internal static List<Pawn> primePrisoners = new List<Pawn>();
        /// <summary>
        /// Tiles of every settlement owned by the first prime prisoner's faction; both patches test
        /// destination tiles against it.
        /// </summary>
        internal static List<int> settlementsTileNumbersCash = new List<int>();
        /// <summary>
        /// Game tick after which the cache is rebuilt; starting at 0 makes the first menu build
        /// after tick 0 rebuild it.
        /// </summary>
        internal static int expirationDate = 0;

        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(CompLaunchable), "GetTransportPodsFloatMenuOptionsAt")]
        static void GetTransportPodsFloatMenuOptionsAt_Postfix(int tile, ref IEnumerable<FloatMenuOption> __result, CompLaunchable __instance)
        {
            // At tick 1000 this sets expiry 1250, so calls up to tick 1250 reuse the cached lists
            // and tick 1251 rebuilds them. The cache is not tied to __instance, so another pod
            // group opened within the window sees the earlier group's data.
            if (Find.TickManager.TicksGame > expirationDate)
            {
                primePrisoners.Clear();
                settlementsTileNumbersCash.Clear();
                expirationDate = Find.TickManager.TicksGame + 250;
                // Collects every prisoner pawn across all transporters in this launch group.
                List<Pawn> allPawnsCaptured = new List<Pawn>();
                var transpodsList = __instance.TransportersInGroup;
                for (int i2 = 0; i2 < transpodsList.Count; i2++)
                {
                    ThingOwner innerContainer = transpodsList[i2].innerContainer;
                    for (int i = 0; i < innerContainer.Count; i++)
                    {
                        if (innerContainer[i] is Pawn pawn && pawn.IsPrisoner) allPawnsCaptured.Add(pawn);
                    }
                }
                foreach (Quest q in from x in Find.QuestManager.QuestsListForReading
                                    where x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing
                                    select x)
                {
                    // A quest qualifies only if its accepter belongs to a non-player faction
                    // hostile to the player and is one of the loaded prisoners, matched by
                    // thingIDNumber.
                    if (q != null && q.AccepterPawn != null && q.AccepterPawn.Faction != null && !q.AccepterPawn.Faction.IsPlayer && q.AccepterPawn.Faction.HostileTo(Faction.OfPlayer) && allPawnsCaptured.Any(x => x.thingIDNumber == q.AccepterPawn.thingIDNumber)) primePrisoners.Add(q.AccepterPawn);
                }
                // Returning here leaves both lists empty until the expiry tick, so the relabel
                // below is skipped for that window.
                if (primePrisoners.Any() == false || primePrisoners[0] == null || primePrisoners[0].Faction == null) return;
                settlementsTileNumbersCash = (from x in Find.WorldObjects.Settlements where x.Faction == primePrisoners[0].Faction select x.Tile).ToList();
            }
            // The relabel runs only when the hovered tile is one of the cached settlement tiles
            // and a prime prisoner exists.
            if (settlementsTileNumbersCash != null && settlementsTileNumbersCash.Any(x => x == tile) && primePrisoners.Any())
            {
                List<FloatMenuOption> tempFloatMenu = __result.ToList();
                for (int i = tempFloatMenu.Count() - 1; i >= 0; i--)
                {
                    // Matched by exact translated label text; other options pass through
                    // unchanged.
                    if (tempFloatMenu[i].Label == "TransportPodsContentsWillBeLost".Translate())
                    {
                        tempFloatMenu[i].Label = "KUKKOLO_PrisonerReleasedByPod".Translate(primePrisoners[0]);
                    }
                }
            __result = tempFloatMenu;

            }
        }
      
        [HarmonyPrefix]
        [HarmonyPriority(int.MaxValue)]
        [HarmonyPatch(typeof(CompLaunchable), "TryLaunch")]
        static void TryLaunch_Prefix(int destinationTile, TransportPodsArrivalAction arrivalAction, CompLaunchable __instance)
        {
            try
            {
                // Depends on the cache filled by the float-menu postfix; with no cached prisoner
                // the launch is left untouched.
                if (primePrisoners.Any() == false || primePrisoners[0] == null || primePrisoners[0].Faction == null) return;
                if (settlementsTileNumbersCash.Contains(destinationTile))
                {                   
                    // Only a launch with no arrival action (contents would be lost) or a gift
                    // action triggers the surrender.
                    if (arrivalAction == null || arrivalAction is TransportPodsArrivalAction_GiveGift)
                    {
                        foreach (Quest q in from x in Find.QuestManager.QuestsListForReading
                                            where x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing
                                            select x)
                        {
                            // Beyond the cached match, the accepter must still be inside one of
                            // this group's transporters at launch time.
                            if (q != null && q.AccepterPawn != null && q.AccepterPawn.Faction != null && !q.AccepterPawn.Faction.IsPlayer && q.AccepterPawn.Faction.HostileTo(Faction.OfPlayer) && primePrisoners.Any(x => x.thingIDNumber == q.AccepterPawn.thingIDNumber) && __instance.TransportersInGroup.Any(t => t.innerContainer.Contains(q.AccepterPawn)))
                            {
                                KUKKOLO_DuressRequest.Surrender(q, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged; as a void prefix, the original TryLaunch still
                // runs.
                Log.Warning(" threw exception in Patch_CompLaunchable.TryLaunch " + ex.ToString());
            }
        }
    }
}
