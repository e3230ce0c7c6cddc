/*
 * When any truce in truceTermsDictionary still has an expiry tick later than now, takes over
 * raid-faction selection. Factions under active truce are excluded from the choice. The prefix
 * collects those def names into a static list before the weighted picks call the filter. Without
 * an active truce, or on an exception, the original selection runs.
 */
using HarmonyLib;
using RimWorld;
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
    [HarmonyPatch(typeof(IncidentWorker_RaidEnemy))]
    class Patch_IncidentWorker_RaidEnemy
    {
        /// <summary>
        /// Def names with an active truce, rebuilt on each prefix call and read by
        /// FactionCanBeGroupSource through the delegates.
        /// </summary>
        private static List<string> truceFactions;

        [HarmonyPrefix]
        [HarmonyPriority(int.MaxValue)]
        [HarmonyPatch(typeof(IncidentWorker_RaidEnemy), "TryResolveRaidFaction")]
        static bool TryResolveRaidFaction_Prefix(IncidentParms parms, ref bool __result)
        {
            try
            {
                if (parms != null && parms.target is Map)
                {
                    // A truce is active while its stored tick is greater than the current game
                    // tick.
                    if (KUKKOLO_DuressRequest.truceTermsDictionary.Any(x => x.Value > Find.TickManager.TicksGame))
                    {
                        truceFactions = new List<string>();
                        foreach (KeyValuePair<string, int> kvp in KUKKOLO_DuressRequest.truceTermsDictionary)
                        {
                            if (kvp.Value > Find.TickManager.TicksGame)
                            {
                                truceFactions.Add(kvp.Key);
                            }
                        }
                        var map = (Map)parms.target;
                        // A faction already set on parms and hostile is kept as-is without the
                        // truce check. Otherwise a normal weighted pick is tried, then a desperate
                        // one.
                        __result = (parms.faction != null && parms.faction.HostileTo(Faction.OfPlayer))
                            || PawnGroupMakerUtility.TryGetRandomFactionForCombatPawnGroupWeighted(parms, out parms.faction, delegate (Faction f) { return FactionCanBeGroupSource(f, map); })
                            || PawnGroupMakerUtility.TryGetRandomFactionForCombatPawnGroupWeighted(parms, out parms.faction, delegate (Faction f) { return FactionCanBeGroupSource(f, map, true); });
                        // Returning false skips the original method, so __result set here is
                        // final.
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(" threw exception in Patch_PawnGenerator.GetValidCandidatesToRedress_Prefix " + ex.ToString());
                return true;
            }
        }

        static bool FactionCanBeGroupSource(Faction f, Map map, bool desperate = false)
        {
            // Desperate mode drops the temperature and earliest-raid-day rules but still excludes
            // truce, player, defeated, temporary and non-hostile factions.
            if (!truceFactions.Contains(f.def == null ? "" : f.def.defName) && !f.IsPlayer && !f.defeated && !f.temporary && (desperate || (f.def.allowedArrivalTemperatureRange.Includes(map.mapTemperature.OutdoorTemp) && f.def.allowedArrivalTemperatureRange.Includes(map.mapTemperature.SeasonalTemp))) && f.HostileTo(Faction.OfPlayer) && (desperate || GenDate.DaysPassedSinceSettle >= f.def.earliestRaidDays))
            {
                return true;
            }
            return false;
        }
    }
}
