/*
 * Drives the starting toil of the recapture raid. Every 300 ticks, or when needUpdateAllDuties is
 * set, it reassigns every owned pawn's duty. When the target, or what TargetThing resolves it to,
 * can be found, up to four pawns get the retreat duty as carriers. They are either the pawn
 * already carrying the target plus the three able pawns nearest to it, or able pawns whose path to
 * the target is fairly direct. The other pawns escort a carrier or, if fast, kidnap. When no
 * carrier group forms, the toil falls back to breaching: it builds a breach path toward the
 * target, sorts raiders into role lists by their breaching verb, and lets one list breach while
 * the rest escort it.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Random = UnityEngine.Random;

namespace solleTec
{
    public class KUKKOLO_LordToil_OperationRecapture : LordToil_AssaultColonyBreaching
    {
        /// <summary>
        /// Maps raider count to breach width by linear interpolation between the points. For
        /// example, 60 raiders give 1.5, which rounds to 2, and 10 raiders give about 1.08, which
        /// rounds to 1.
        /// </summary>
        private static readonly SimpleCurve BreachRadiusFromNumRaiders = new SimpleCurve
        {
            {
                new CurvePoint(0f, 1f),
                true
            },
            {
                new CurvePoint(120f, 2f),
                true
            }
        };

        /// <summary>
        /// Same form for the walking margin beside the breach path. For example, 30 raiders give 3.
        /// </summary>
        private static readonly SimpleCurve WalkMarginFromNumRaiders = new SimpleCurve
        {
            {
                new CurvePoint(0f, 2f),
                true
            },
            {
                new CurvePoint(60f, 4f),
                true
            }
        };

        /// <summary>
        /// The role lists below are fields so that each fallback pass can clear and refill them.
        /// They are only meaningful within the pass that filled them.
        /// </summary>
        private List<Pawn> pawnsRangedDestructive = new List<Pawn>();

        private List<Pawn> pawnsMeleeDestructive = new List<Pawn>();

        private List<Pawn> pawnsRangedGeneral = new List<Pawn>();

        private List<Pawn> pawnSoloAttackers = new List<Pawn>();

        private List<Pawn> pawnsEscort = new List<Pawn>();

        private List<Pawn> pawnsLost = new List<Pawn>();

        private Pawn rescueTarget;
        /// <summary>
        /// Caches the thing resolved for rescueTarget. The TargetThing property refreshes it.
        /// </summary>
        private Thing targetThing;

        /// <summary>
        /// Setting this forces a refresh on the next tick. It is cleared before UpdateAllDuties
        /// runs.
        /// </summary>
        internal bool needUpdateAllDuties = false;

        public KUKKOLO_LordToil_OperationRecapture(Pawn rescueTarget)
        {
            this.rescueTarget = rescueTarget;
        }
        /// <summary>
        /// Returns null when there is no rescueTarget. Otherwise it re-resolves through
        /// Tool.GetMyOwnerOrMe whenever the cached thing is missing, despawned or off-map, so a
        /// stale reference is not reused.
        /// </summary>
        private Thing TargetThing
        {
            get
            {
                if (rescueTarget == null)
                {
                    return null;
                }
                if (targetThing == null || !targetThing.Spawned || targetThing.Map == null)
                {
                    targetThing = Tool.GetMyOwnerOrMe(rescueTarget);
                }
                return targetThing;
            }
        }
        public override void LordToilTick()
        {
            // Runs at tick 0 of the toil and then every 300 ticks.
            if (lord.ticksInToil % 300 == 0 || needUpdateAllDuties)
            {
                needUpdateAllDuties = false;
                UpdateAllDuties();
            }
        }

        public override void UpdateAllDuties()
        {
            // With no owned pawns there is nothing to assign, and raiders[0] below would throw.
            if (lord == null || lord.ownedPawns == null || !lord.ownedPawns.Any())
            {
                return;
            }

            // allowOperation gates the carrier branch. noPawnWantKidnap is set when a pawn already
            // carries the target, and it narrows how many others escort.
            bool allowOperation = false;
            bool noPawnWantKidnap = false;

            if (lord != null && lord.ownedPawns != null)
            {
                if (TargetThing != null)
                {
                    //病気などで動けないか気になった場合直す
                    foreach (Pawn p in lord.ownedPawns)
                    {
                        if (p != null && p.jobs != null && p.jobs.curJob != null && p.jobs.curJob.def != null)
                        {
                            // Shrinking the expiry interval lets wander jobs end almost at once,
                            // so these pawns can act on the duties set below.
                            if (p.jobs.curJob.def.defName == "GotoWander" || p.jobs.curJob.def.defName == "Wait_Wander")
                            {
                                p.jobs.curJob.expiryInterval = 1;
                            }
                        }
                    }

                    //対象と一番近い４名を選出
                    var maybeCarriers = new List<Pawn>();
                    Pawn carrier = null;

                    // The carrier is matched by comparing thingIDNumber of the carried thing with
                    // that of rescueTarget. rescueTarget is non-null here because TargetThing
                    // returned non-null.
                    carrier = lord.ownedPawns
                        .Where(x => x != null && x.carryTracker != null && x.carryTracker.innerContainer != null && x.carryTracker.CarriedThing != null && x.carryTracker.CarriedThing.thingIDNumber == this.rescueTarget.thingIDNumber).FirstOrDefault();


                    if (carrier != null)
                    {
                        maybeCarriers.Add(carrier);

                        allowOperation = true;
                        noPawnWantKidnap = true;

                        var nearestToCarrier = lord.ownedPawns
                            .Where(x => x != null
                                                                && x.health != null
                                                                && !x.Dead && !x.Downed
                                                                && x.mindState != null
                                                                && x.mindState.mentalStateHandler != null
                                                                && !x.InAggroMentalState)
                            .OrderBy(x => (x.Position - carrier.Position).LengthHorizontalSquared)
                            .ToList();

                        if (nearestToCarrier.Any())
                        {
                            // Adds up to three of the nearest able pawns. For example, 5 able
                            // pawns give i = 0..2, and 2 able pawns give i = 0..1.
                            for (int i = 0; i <= Math.Min(2, nearestToCarrier.Count() - 1); i++)
                            {
                                maybeCarriers.Add(nearestToCarrier[i]);
                            }
                        }
                    }
                    else
                    {
                        // Able pawns are ordered by squared distance to the target, so the nearest
                        // ones are tried first.
                        var ableRaiders = lord.ownedPawns
                            .Where(x => x != null
                                                                && x.health != null
                                                                && !x.Dead && !x.Downed
                                                                && x.mindState != null
                                                                && x.mindState.mentalStateHandler != null
                                                                && !x.InAggroMentalState)
                            .OrderBy(x => (x.Position - TargetThing.Position).LengthHorizontalSquared)
                            .ToList();


                        // This is null under another lord job type, in which case the
                        // unleasherdTick check below is skipped.
                        var ldJob = lord.LordJob as KUKKOLO_LordJob_OperationRecapture;
                        foreach (Pawn p in ableRaiders)
                        {
                            if (p.Map != null && p.Map.pathFinder != null && p.Map.pawnPathPool != null)
                            {
                                if (p.Position.IsValid && TargetThing != null && TargetThing.Map != null)
                                {
                                    if (TargetThing.Position.IsValid)
                                    {

                                        // The search uses deadly danger, does not pass closed
                                        // doors, and ends at the closest touching cell.
                                        PawnPath path = p.Map.pathFinder.FindPath(p.Position, TargetThing.Position, TraverseParms.For(p, Danger.Deadly, TraverseMode.NoPassClosedDoors), Verse.AI.PathEndMode.ClosestTouch);
                                        var count = path.NodesReversed.Count();
                                        if (path.Found)
                                        {


                                            if (count >= 2)
                                            {
                                                // The Chebyshev distance between the path's two ends
                                                // is the least number of steps an open map would
                                                // need.
                                                var x_diff = Math.Abs(path.NodesReversed[count - 1].x - path.NodesReversed[0].x);
                                                var z_diff = Math.Abs(path.NodesReversed[count - 1].z - path.NodesReversed[0].z);
                                                // Accepts a path no more than 8 nodes longer than
                                                // that distance. For example, a pawn at (10,10) and
                                                // a target at (30,15) give max(20,5) = 20, so at
                                                // most 28 nodes pass.
                                                if (count <= Math.Max(x_diff, z_diff) + 8)
                                                {
                                                    allowOperation = true;
                                                }
                                            }
                                            else
                                            {
                                                // A found path with fewer than two nodes means the
                                                // pawn is already at or next to the target.
                                                allowOperation = true;
                                            }

                                        }


                                        // The Harmony Traverse over this map's path pool is built
                                        // once per map and cached in TraversePool.
                                        if (!TraversePool.traversePawnPathPoolDictionary.ContainsKey(p.Map))
                                        {
                                            var traverse = HarmonyLib.Traverse.Create(p.Map.pawnPathPool);
                                            TraversePool.traversePawnPathPoolDictionary.Add(p.Map, traverse);
                                        }
                                        // Reads the pool's private "paths" field, then writes back
                                        // a copy that no longer contains the path just found.
                                        var currentPaths = TraversePool.traversePawnPathPoolDictionary[p.Map].Field("paths").GetValue<IEnumerable<PawnPath>>();
                                        if (currentPaths != null)
                                        {
                                            var updatedPaths = new List<PawnPath>(currentPaths);
                                            updatedPaths.Remove(path);
                                            TraversePool.traversePawnPathPoolDictionary[p.Map].Field("paths").SetValue(updatedPaths);
                                        }

                                    }
                                }
                            }

                            // allowOperation is not reset inside this loop. Once one pawn passes
                            // the path check, every later pawn in the loop is added as well.
                            if (allowOperation)
                            {
                                maybeCarriers.Add(p);
                            }


                            var maybeCarrierCount = maybeCarriers.Count();
                            // Stops once four candidates are held, which matches the cap in the
                            // carrying branch.
                            if (maybeCarrierCount > 3)
                            {
                                break;
                            }

                            if (maybeCarrierCount == 1)
                            {
                                // With a single candidate, the search stops early while the game
                                // tick is at most unleasherdTick + 1. For example, with
                                // unleasherdTick = 5000, tick 5001 stops the search and tick 5002
                                // continues.
                                if (ldJob != null && ldJob.unleasherdTick > 0 && ldJob.unleasherdTick + 1 >= Find.TickManager.TicksGame)
                                {
                                    break;
                                }
                            }

                        }
                    }

                    // If no candidate passed, control falls through to the breaching fallback
                    // below.
                    if (allowOperation && maybeCarriers.Any())
                    {
                        foreach (Pawn p in maybeCarriers)
                        {
                            p.mindState.duty = new PawnDuty(KUKKOLO_DefOf.KUKKOLO_Retreat);
                        }

                        // Except removes the candidates, leaving the pawns that will escort or
                        // kidnap, in ownedPawns order.
                        List<Pawn> otherRaiders = new List<Pawn>(lord.ownedPawns.Where(x => x != null));
                        otherRaiders = otherRaiders.Except(maybeCarriers).ToList();

                        for (int i = 0; i < otherRaiders.Count(); i++)
                        {
                            // When nobody carries the target, all of these pawns escort. When
                            // someone does, indices 0 through max(count/2, 3) escort and the rest
                            // may kidnap. For example, 10 others give max(5,3) = 5, so indices 0–5
                            // escort and 6–9 are checked for speed.
                            if (!noPawnWantKidnap || i <= Math.Max(otherRaiders.Count() / 2, 3))
                            {
                                // The escort leader is the first candidate that is alive,
                                // preferring one already carrying a pawn. The radius is drawn per
                                // pawn from 6–10.
                                otherRaiders[i].mindState.duty = new PawnDuty(KUKKOLO_DefOf.KUKKOLO_Escort, maybeCarriers
                                    .OrderByDescending(x => x.health != null && !x.Dead)
                                    .ThenByDescending(x => x.IsCarryingPawn())
                                    .FirstOrDefault(), Random.Range(6f, 10f));
                            }
                            else
                            {
                                // Only pawns with MoveSpeed above 3.22 are sent to kidnap. Slower
                                // ones keep escorting.
                                if(otherRaiders[i].GetStatValue(StatDefOf.MoveSpeed) > 3.22f)
                                {
                                    otherRaiders[i].mindState.duty = new PawnDuty(KUKKOLO_DefOf.KUKKOLO_Kidnap);
                                }
                                else
                                {
                                    otherRaiders[i].mindState.duty = new PawnDuty(KUKKOLO_DefOf.KUKKOLO_Escort, maybeCarriers
                                    .OrderByDescending(x => x.health != null && !x.Dead)
                                    .ThenByDescending(x => x.IsCarryingPawn())
                                    .FirstOrDefault(), Random.Range(6f, 10f));
                                }
                            }
                        }

                        // Returning here skips the breaching fallback, which would overwrite these
                        // duties.
                        return;
                    }
                }

                //rescueTarget見つけられないなどでここまで来たらデフォの行動パターン
                var raiders = lord.ownedPawns.Where(x => x != null).ToList();
                // The breach plan is rebuilt only while no valid breachDest exists. Otherwise the
                // plan from an earlier pass is reused.
                if (!base.Data.breachDest.IsValid)
                {
                    base.Data.Reset();
                    // The path starts at the held position of the first non-null owned pawn.
                    base.Data.breachStart = raiders[0].PositionHeld;
                    // AccessTools.Field returns null when no such field exists, so the write to
                    // this grid's tweakWallHpCost is skipped in that case.
                    var tweakWallHpCost = HarmonyLib.AccessTools.Field(typeof(Verse.AI.BreachingGrid), "tweakWallHpCost");
                    if (tweakWallHpCost != null)
                    {
                        tweakWallHpCost.SetValue(base.Data.breachingGrid, 0f);
                    }
                    if (TargetThing != null)
                    {
                        base.Data.breachDest = TargetThing.Position;
                    }
                    // Without a target position, the destination comes from GenAI.RandomRaidDest
                    // starting at breachStart.
                    if (base.Data.breachDest == IntVec3.Invalid)
                    {
                        base.Data.breachDest = GenAI.RandomRaidDest(base.Data.breachStart, base.Map);
                    }
                    int breachRadius = Mathf.RoundToInt(BreachRadiusFromNumRaiders.Evaluate(raiders.Count));
                    int walkMargin = Mathf.RoundToInt(WalkMarginFromNumRaiders.Evaluate(raiders.Count));
                    base.Data.breachingGrid.CreateBreachPath(base.Data.breachStart, base.Data.breachDest, breachRadius, walkMargin, useAvoidGrid);
                }
                pawnsRangedDestructive.Clear();
                pawnsMeleeDestructive.Clear();
                pawnsRangedGeneral.Clear();
                pawnSoloAttackers.Clear();
                pawnsEscort.Clear();
                pawnsLost.Clear();
                // maxRange starts at 12 and is lowered to the shortest range among ranged building
                // destroyers.
                base.Data.maxRange = 12f;
                // destroyerCount counts melee and ranged destroyers together, which caps the
                // breaching group.
                int destroyerCount = 0;
                for (int j = 0; j < raiders.Count; j++)
                {
                    Pawn pawn = raiders[j];
                    // Pawns that cannot reach breachStart get only the backup duty.
                    if (!pawn.CanReach(base.Data.breachStart, Verse.AI.PathEndMode.OnCell, Danger.Deadly))
                    {
                        pawnsLost.Add(pawn);
                        continue;
                    }
                    Verb verb = pawn.FindVerbToUseForBreaching();
                    // A ranged verb is refused once 5 destroyers are counted, and a melee verb
                    // once 6 are. For example, after 5 destroyers a ranged pawn escorts, but a
                    // melee pawn still becomes the sixth destroyer.
                    if (verb == null || (!verb.IsMeleeAttack && destroyerCount >= 5) || (verb.IsMeleeAttack && destroyerCount >= 6))
                    {
                        pawnsEscort.Add(pawn);
                    }
                    else if (!pawn.RaceProps.IsMechanoid && verb.IsSoloAttackVerb())
                    {
                        pawnSoloAttackers.Add(pawn);
                    }
                    else if (verb.verbProps.ai_IsBuildingDestroyer)
                    {
                        if (verb.IsMeleeAttack)
                        {
                            destroyerCount++;
                            pawnsMeleeDestructive.Add(pawn);
                        }
                        else
                        {
                            destroyerCount++;
                            pawnsRangedDestructive.Add(pawn);
                            base.Data.maxRange = Math.Min(base.Data.maxRange, verb.verbProps.range);
                        }
                    }
                    else if (verb.IsMeleeAttack)
                    {
                        pawnsEscort.Add(pawn);
                    }
                    else
                    {
                        pawnsRangedGeneral.Add(pawn);
                    }
                }
                bool hasMeleeDestroyers = pawnsMeleeDestructive.Any();
                if (pawnsRangedDestructive.Any())
                {
                    // Ranged destroyers breach unless melee destroyers outnumber them. For
                    // example, 2 melee and 3 ranged give a ranged breach, while 4 melee and 3
                    // ranged fall to the melee branch.
                    if (!hasMeleeDestroyers || pawnsMeleeDestructive.Count <= pawnsRangedDestructive.Count)
                    {
                        BalanceAndSetDuties(base.Data.breachDest, pawnsRangedDestructive, pawnSoloAttackers, pawnsRangedGeneral, pawnsMeleeDestructive, pawnsEscort, base.Data.breachDest);
                        SetBackupDuty(pawnsLost);
                        return;
                    }
                }
                if (hasMeleeDestroyers)
                {
                    BalanceAndSetDuties(base.Data.breachDest, pawnsMeleeDestructive, pawnSoloAttackers, pawnsRangedDestructive, pawnsRangedGeneral, pawnsEscort, base.Data.breachDest);
                    SetBackupDuty(pawnsLost);
                    return;
                }
                // Ranged general pawns breach only when there are no destroyers of either kind.
                if (pawnsRangedGeneral.Any())
                {
                    BalanceAndSetDuties(base.Data.breachDest, pawnsRangedGeneral, pawnSoloAttackers, pawnsMeleeDestructive, pawnsRangedDestructive, pawnsEscort, base.Data.breachDest);
                    SetBackupDuty(pawnsLost);
                    return;
                }
                // No list can breach, so every pawn gets the plain colony assault duty.
                SetBackupDuty(pawnsMeleeDestructive);
                SetBackupDuty(pawnsRangedDestructive);
                SetBackupDuty(pawnsRangedGeneral);
                SetBackupDuty(pawnSoloAttackers);
                SetBackupDuty(pawnsEscort);
                SetBackupDuty(pawnsLost);
            }
        }

        /// <summary>
        /// Gives breach and solo duties aimed at breachDest and points all three escort lists at
        /// one breacher. Callers pass breachDest for both position parameters.
        /// </summary>
        private static void BalanceAndSetDuties(IntVec3 breachDest, List<Pawn> breachers, List<Pawn> soloAttackers, List<Pawn> escorts1, List<Pawn> escorts2, List<Pawn> escorts3, IntVec3 TargetThingPosition)
        {
            // Solo attackers with no other company are moved into escorts3, so they escort instead
            // of attacking alone. This mutates the caller's field list for this pass.
            if (!escorts1.Any() && !escorts2.Any() && !escorts3.Any() && soloAttackers.Any())
            {
                escorts3.AddRange(soloAttackers);
                soloAttackers.Clear();
            }
            SetBreachDuty(breachers, breachDest);
            SetSoloAttackDuty(soloAttackers, breachDest);
            SetEscortDuty(escorts1, breachers, TargetThingPosition);
            SetEscortDuty(escorts2, breachers, TargetThingPosition);
            SetEscortDuty(escorts3, breachers, TargetThingPosition);
        }

        private static void SetBackupDuty(List<Pawn> pawns)
        {

            for (int i = 0; i < pawns.Count; i++)
            {
                pawns[i].mindState.duty = new PawnDuty(DutyDefOf.AssaultColony);
            }
        }

        private static void SetBreachDuty(List<Pawn> breachers, IntVec3 breachDest)
        {
            for (int i = 0; i < breachers.Count; i++)
            {
                breachers[i].mindState.duty = new PawnDuty(KUKKOLO_DefOf.KUKKOLO_OperationRecapture, breachDest);
            }
        }

        /// <summary>
        /// Solo attackers get the same duty and focus cell as breachers.
        /// </summary>
        private static void SetSoloAttackDuty(List<Pawn> breachers, IntVec3 breachDest)
        {
            for (int i = 0; i < breachers.Count; i++)
            {
                breachers[i].mindState.duty = new PawnDuty(KUKKOLO_DefOf.KUKKOLO_OperationRecapture, breachDest);
            }
        }

        /// <summary>
        /// Chooses one leader for the whole escort list: living pawns first, then, when the
        /// position is valid, the one nearest to it.
        /// </summary>
        private static void SetEscortDuty(List<Pawn> escorts, List<Pawn> targets, IntVec3 TargetThingPosition)
        {
            Pawn pawn = null;
            if (TargetThingPosition.IsValid)
            {
                pawn = targets.OrderByDescending(x => x.health != null && !x.Dead)
                    .ThenBy(x => (x.Position - TargetThingPosition).LengthHorizontalSquared).FirstOrDefault(); 
            }
            else
            {
                pawn = targets.OrderByDescending(x => x.health != null && !x.Dead).FirstOrDefault();
            }
            for (int i = 0; i < escorts.Count; i++)
            {
                // Each escort draws its own follow radius from 6–10.
                escorts[i].mindState.duty = new PawnDuty(KUKKOLO_DefOf.KUKKOLO_Escort, pawn, Random.Range(6f, 10f));
            }
        }
    }
}
