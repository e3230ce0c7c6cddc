/*
 * Chooses the next job for a pawn in a recapture lord, on top of vanilla breaching. If the rescue
 * target (or whatever Tool.GetMyOwnerOrMe returns for it) can be reached by a path without much
 * detour, or the pawn already stands near its duty focus, AfterBreaching decides the outcome.
 * Otherwise UpdateBreachingTarget refreshes the pawn's breach target, and a change of target flags
 * the recapture lord toil to rebuild duties. Then the pawn either deconstructs a sturdy obstacle
 * or one close to the rescue target, attacks it in melee, or shoots it. TraversePool keeps one
 * Harmony Traverse per map over the pawn path pool, shared by every call.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using RimWorld;
using HarmonyLib;

namespace solleTec
{
    public class KUKKOLO_JobGiver_AIOperationRecapture : JobGiver_AIBreaching
    {
        protected override Verse.AI.Job TryGiveJob(Pawn pawn)
        {
            if (pawn == null || pawn.mindState == null)
            {
                return null;
            }

            // IntVec3.Zero counts as valid, so when there is no duty focus the proximity check
            // further down compares against cell (0,0).
            IntVec3 dutyPos = IntVec3.Zero;

            if(pawn.mindState != null && pawn.mindState.duty != null && pawn.mindState.duty.focus != LocalTargetInfo.Invalid)
            {
                dutyPos = pawn.mindState.duty.focus.Cell;
            }

            Thing targetCorpsePawn = null;


            Lord lord = pawn.GetLord();
            KUKKOLO_LordJob_OperationRecapture lordJob = null;

            if (lord != null)
            {
                lordJob = lord.LordJob as KUKKOLO_LordJob_OperationRecapture;
                // The path and blast-distance checks below use the position of whatever
                // Tool.GetMyOwnerOrMe returns for the lord's rescue target.
                targetCorpsePawn = Tool.GetMyOwnerOrMe(lordJob.rescueTarget);
            }

            if (pawn.Position.IsValid && pawn.Map != null && pawn.Map.pathFinder != null && pawn.Map.pawnPathPool != null)
            {
                if (pawn.Position.IsValid && targetCorpsePawn != null)
                {
                    if (targetCorpsePawn.Position.IsValid && targetCorpsePawn.Map != null)
                    {
                        // Closed doors block this path, so a path that is found means the target
                        // can be reached without breaching anything.
                        PawnPath path = pawn.Map.pathFinder.FindPath(pawn.Position, targetCorpsePawn.Position, TraverseParms.For(pawn, Danger.Deadly, TraverseMode.NoPassClosedDoors, false, false, false), PathEndMode.ClosestTouch);

                        bool pathNotTooLong = true; // New variable to control the length of the path.

                        int nodesCount = path.NodesReversed.Count();

                        // A detour test: with endpoints (0,0) and (10,3) the limit is max(10,3)+8
                        // = 18, so a path of 19 or more nodes counts as too long and the pawn goes
                        // on to breach.
                        if (path.Found && nodesCount >= 2) // Only perform the check if path is found and has more than one node
                        {
                            int dxAbsolute = System.Math.Abs(path.NodesReversed[nodesCount -1].x - path.NodesReversed[0].x);
                            int dzAbsolute = System.Math.Abs(path.NodesReversed[nodesCount -1].z - path.NodesReversed[0].z);

                            // If the nodes count is more than the maximum of the absolute diffs plus 8, we consider the path too long.
                            if (nodesCount > System.Math.Max(dxAbsolute, dzAbsolute) + 8)
                            {
                                pathNotTooLong = false;
                            }
                        }

                        // The Traverse over the map's path pool is created once per map and then
                        // reused from the static dictionary.
                        if (!TraversePool.traversePawnPathPoolDictionary.ContainsKey(pawn.Map))
                        {
                            Traverse traverse = Traverse.Create(pawn.Map.pawnPathPool);
                            TraversePool.traversePawnPathPoolDictionary.Add(pawn.Map, traverse);
                        }

                        // Only a found path that is short enough skips breaching; both branches
                        // first take this path out of the pool's list.
                        if (path.Found & pathNotTooLong)
                        {
                            // Reads the pool's private "paths" field by reflection, copies it
                            // without this path and writes the new list back.
                            IEnumerable<PawnPath>? currentPaths = TraversePool.traversePawnPathPoolDictionary[pawn.Map].Field("paths").GetValue<IEnumerable<PawnPath>>();

                            if (currentPaths != null)
                            {
                                List<PawnPath> updatedPaths = new List<PawnPath>(currentPaths);
                                updatedPaths.Remove(path);

                                TraversePool.traversePawnPathPoolDictionary[pawn.Map].Field("paths").SetValue(updatedPaths);
                            }

                            // The target is reachable, so no breach is needed and AfterBreaching
                            // handles pickup or release.
                            return AfterBreaching(pawn);
                        }
                        else
                        {
                            IEnumerable<PawnPath>? currentPaths = TraversePool.traversePawnPathPoolDictionary[pawn.Map].Field("paths").GetValue<IEnumerable<PawnPath>>();

                            if (currentPaths != null)
                            {
                                List<PawnPath> updatedPaths = new List<PawnPath>(currentPaths);
                                updatedPaths.Remove(path);

                                TraversePool.traversePawnPathPoolDictionary[pawn.Map].Field("paths").SetValue(updatedPaths);
                            }
                        }
                    }
                }
            }


            if (dutyPos.IsValid)
            {
                // Within 5 cells (squared distance under 25), in the same room and within 9
                // passable regions or portals with doors treated as closed, the duty spot counts
                // as reached.
                if (dutyPos.DistanceToSquared(pawn.Position) < 25f && dutyPos.GetRoom(pawn.Map) == pawn.GetRoom())
                {
                    if (dutyPos.WithinRegions(pawn.Position, pawn.Map, 9, TraverseParms.For(TraverseMode.NoPassClosedDoors), RegionType.Set_Passable | RegionType.Portal))
                    {
                        return AfterBreaching(pawn);
                    }
                }
            }
            
            Verb verb = BreachingUtility.FindVerbToUseForBreaching(pawn);

            // A pawn with no verb able to breach gets no job from this giver.
            if(verb == null) { return null; }

            // The ID before the refresh (-1 when there is none) shows whether
            // UpdateBreachingTarget moved the pawn to a different target.
            int lastTargetNumber = -1;

            if (pawn.mindState.breachingTarget != null && pawn.mindState.breachingTarget.target != null)
            {
                lastTargetNumber = pawn.mindState.breachingTarget.target.thingIDNumber;
            }

            UpdateBreachingTarget(pawn, verb);

            var breachingTarget = pawn.mindState.breachingTarget;

            // A new target sets needUpdateAllDuties so the recapture lord toil can reassign duties
            // around it.
            if(breachingTarget != null && breachingTarget.target != null && breachingTarget.target.thingIDNumber != lastTargetNumber && lord != null)
            {
                KUKKOLO_LordToil_OperationRecapture? lordToil = lord.CurLordToil as KUKKOLO_LordToil_OperationRecapture;

                if(lordToil != null && !lordToil.needUpdateAllDuties)
                {
                    lordToil.needUpdateAllDuties = true;
                }
            }


            // With no breach target the pawn falls back to AfterBreaching; a target without a
            // valid firing position ends in a null job at the bottom.
            if (breachingTarget == null)
            {
                return AfterBreaching(pawn);
            }
            else if(breachingTarget.firingPosition.IsValid)
            {
                Thing thing = breachingTarget.target;
                IntVec3 firingPosition = breachingTarget.firingPosition;

                // Stays 0 for melee verbs and for projectiles that do not explode.
                float explosionRadius = 0f;

                if(verb.verbProps != null && verb.verbProps.defaultProjectile != null && verb.verbProps.defaultProjectile.projectile != null)
                {
                    explosionRadius = verb.verbProps.defaultProjectile.projectile.explosionRadius;
                }

                bool possibleCollapse = false;

                if (thing != null && thing != targetCorpsePawn)
                {
                    // Deconstruct instead of attacking when the obstacle has over 840 HP, or when
                    // a ranged shot could hit the rescue target. Example: ForcedMissRadius 2 plus
                    // explosionRadius 3.9 gives 5.9, which reaches a target 5 cells from the
                    // obstacle.
                    if(thing.HitPoints > 840 || (!verb.IsMeleeAttack && targetCorpsePawn != null && verb.verbProps != null && thing.Position.IsValid && thing.Map != null && targetCorpsePawn.Position.IsValid && targetCorpsePawn.Map != null && verb.verbProps.ForcedMissRadius + explosionRadius >= (targetCorpsePawn.Position - thing.Position).LengthHorizontal))
                    {
                        // Traps must be stepped on (OnCell), other buildings only touched; closed
                        // doors still block the route.
                        if (ReachabilityUtility.CanReach(pawn, thing.Position, thing is Building_Trap ? PathEndMode.OnCell : PathEndMode.Touch, Danger.Deadly, false, false, TraverseMode.NoPassClosedDoors))
                        {
                            if (Tool.CanReservePlus(pawn, thing, 1, -1, null, false))
                            {
                                // ignoreDesignations lets the removal toils run without a
                                // Deconstruct designation on the obstacle.
                                Verse.AI.Job cantReachJob = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_Deconstruct, thing);
                                cantReachJob.count = 1;
                                cantReachJob.locomotionUrgency = LocomotionUrgency.Jog;
                                cantReachJob.ignoreDesignations = true;
                                return cantReachJob;
                            }
                            else
                            {
                                // The obstacle is reachable but held by someone else; this later
                                // blocks explosive shots at it.
                                possibleCollapse = true;
                            }
                        }
                        // Fallback: colonist buildings that are impassable, lie within 3 cells of
                        // the obstacle and sit in the quadrant facing the rescue target. Example:
                        // a target with larger x and z than the obstacle keeps only buildings with
                        // x and z at least the obstacle's. Quadrants share their edge cells, and
                        // the first matching branch wins.
                        List<Building> destructTargets = new List<Building>();
                        float deconstructRadius = 3f;

                        if (targetCorpsePawn == null)
                        {
                            // No rescue target to orient the search by.
                        }
                        else if (targetCorpsePawn.Position.x >= thing.Position.x && targetCorpsePawn.Position.z >= thing.Position.z)
                        {
                            destructTargets = thing.Map.listerBuildings.allBuildingsColonist.Where(b => b.Position.x >= thing.Position.x && b.Position.z >= thing.Position.z && b.def != null && b.def.passability == Traversability.Impassable && (b.Position - thing.Position).LengthHorizontal <= deconstructRadius).ToList();
                        }
                        else if(targetCorpsePawn.Position.x >= thing.Position.x && targetCorpsePawn.Position.z <= thing.Position.z)
                        {
                            destructTargets = thing.Map.listerBuildings.allBuildingsColonist.Where(b => b.Position.x >= thing.Position.x && b.Position.z <= thing.Position.z && b.def != null && b.def.passability == Traversability.Impassable && (b.Position - thing.Position).LengthHorizontal <= deconstructRadius).ToList();
                        }
                        else if (targetCorpsePawn.Position.x <= thing.Position.x && targetCorpsePawn.Position.z >= thing.Position.z)
                        {
                            destructTargets = thing.Map.listerBuildings.allBuildingsColonist.Where(b => b.Position.x <= thing.Position.x && b.Position.z >= thing.Position.z && b.def != null && b.def.passability == Traversability.Impassable && (b.Position - thing.Position).LengthHorizontal <= deconstructRadius).ToList();
                        }
                        else if (targetCorpsePawn.Position.x <= thing.Position.x && targetCorpsePawn.Position.z <= thing.Position.z)
                        {
                            destructTargets = thing.Map.listerBuildings.allBuildingsColonist.Where(b => b.Position.x <= thing.Position.x && b.Position.z <= thing.Position.z && b.def != null && b.def.passability == Traversability.Impassable && (b.Position - thing.Position).LengthHorizontal <= deconstructRadius).ToList();
                        }

                        // Candidates are tried from index 1 in list order, and the first
                        // reachable, reservable one becomes the deconstruct job.
                        for (int index = 1; index <= destructTargets.Count() - 1; index++)
                        {
                            if (!targetCorpsePawn.Position.IsValid || targetCorpsePawn.Map == null || !destructTargets[index].Position.IsValid || destructTargets[index].Map == null) { continue; }
                            if (ReachabilityUtility.CanReach(pawn, destructTargets[index].Position, destructTargets[index] is Building_Trap ? PathEndMode.OnCell : PathEndMode.Touch, Danger.Deadly, false, false, TraverseMode.NoPassClosedDoors))
                            {
                                if (Tool.CanReservePlus(pawn, destructTargets[index], 1, -1, null, false))
                                {
                                    Verse.AI.Job cantReachJob = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_Deconstruct, destructTargets[index]);
                                    cantReachJob.count = 1;
                                    cantReachJob.locomotionUrgency = LocomotionUrgency.Jog;
                                    cantReachJob.ignoreDesignations = true;
                                    return cantReachJob;
                                }
                            }
                        }
                    }
                    // Melee breachers sprint to the obstacle; this also happens when a deconstruct
                    // was wanted but no job could be made.
                    if (verb.IsMeleeAttack)
                    {

                        Verse.AI.Job meleeJob = JobMaker.MakeJob(JobDefOf.AttackMelee, thing, firingPosition);
                        meleeJob.verbToUse = verb;
                        meleeJob.locomotionUrgency = LocomotionUrgency.Sprint;
                        BreachingUtility.FinalizeTrashJob(meleeJob);
                        return meleeJob;
                    }
                    else if (lord != null && lordJob != null && verb.verbProps != null && verb.verbProps.defaultProjectile != null && lord != null && lord.ownedPawns != null)
                    {
                        // Check if the projectile is an explosive
                        if (typeof(Projectile_Explosive).IsAssignableFrom(verb.verbProps.defaultProjectile.thingClass) ||
                            typeof(Projectile_DoomsdayRocket).IsAssignableFrom(verb.verbProps.defaultProjectile.thingClass) ||
                            typeof(Projectile_HellsphereCannon).IsAssignableFrom(verb.verbProps.defaultProjectile.thingClass) ||
                            verb.verbProps.defaultProjectile.GetCompProperties<CompProperties_Explosive>() != null)
                        {
                            // Explosive fire is withheld when the obstacle was reachable but could
                            // not be reserved.
                            if (possibleCollapse)
                            {
                                return null;
                            } 
                        }
                    }

                    // If the firing cell is not standable or another pawn holds it as a
                    // destination, the job gets no firing cell as its second target.
                    bool canStandAtShootingPosition = GenGrid.Standable(firingPosition, pawn.Map) && pawn.Map.pawnDestinationReservationManager.CanReserve(firingPosition, pawn);
                    Verse.AI.Job shootJob = JobMaker.MakeJob(JobDefOf.UseVerbOnThing, thing, canStandAtShootingPosition ? firingPosition : IntVec3.Invalid);
                    shootJob.verbToUse = verb;
                    shootJob.preventFriendlyFire = true;
                    shootJob.locomotionUrgency = LocomotionUrgency.Jog;
                    BreachingUtility.FinalizeTrashJob(shootJob);
                    return shootJob;
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes the lord toil's current breach target first, then drops the pawn's own target
        /// if it is destroyed, no longer the lord's target, the pawn stands on a marker cell of 10,
        /// the verb cannot hit it from the firing cell, that cell is unreachable, or another pawn
        /// is the solo attacker. The pawn then takes the lord's target with no firing cell and
        /// looks for a cast position. The result is written to mindState and the breaching grid is
        /// notified only when something changed.
        /// </summary>
        private void UpdateBreachingTarget(Pawn pawn, Verb verb)
        {
            LordToil_AssaultColonyBreaching lordToil = BreachingUtility.LordToilOf(pawn);
            if (lordToil != null)
            {
                lordToil.UpdateCurrentBreachTarget();
                LordToilData_AssaultColonyBreaching data = lordToil.Data;
                BreachingGrid breachingGrid = lordToil.Data.breachingGrid;
                BreachingTargetData breachingTargetData = pawn.mindState.breachingTarget;
                bool changed = false;


                if (breachingTargetData != null)
                {
                    if (breachingTargetData.target.Destroyed ||
                        data.currentTarget != breachingTargetData.target ||
                        breachingGrid.MarkerGrid[pawn.Position] == 10 ||
                        (breachingTargetData.firingPosition.IsValid && !verb.IsMeleeAttack && !verb.CanHitTargetFrom(breachingTargetData.firingPosition, breachingTargetData.target)) ||
                        (breachingTargetData.firingPosition.IsValid && !ReachabilityUtility.CanReach(pawn, breachingTargetData.firingPosition, PathEndMode.OnCell, Danger.Deadly, false, false, TraverseMode.NoPassClosedDoors)) ||
                        (data.soloAttacker != null && pawn != data.soloAttacker))
                    {
                        breachingTargetData = null;
                        changed = true;
                    }

                }

                if (breachingTargetData == null && data.currentTarget != null)
                {
                    changed = true;
                    breachingTargetData = new BreachingTargetData(data.currentTarget, IntVec3.Invalid);
                }

                // Solo-attack verbs may fire only for the designated solo attacker; other verbs
                // only while no solo attacker is set.
                bool mayFire = BreachingUtility.IsSoloAttackVerb(verb) ? data.soloAttacker == pawn : data.soloAttacker == null;
                if (breachingTargetData != null && !breachingTargetData.firingPosition.IsValid && BreachingUtility.CanDamageTarget(verb, breachingTargetData.target) && mayFire && BreachingUtility.TryFindCastPosition(pawn, verb, breachingTargetData.target, out breachingTargetData.firingPosition))
                {
                    changed = true;
                }

                if (changed)
                {
                    pawn.mindState.breachingTarget = breachingTargetData;
                    breachingGrid.Notify_PawnStateChanged(pawn);
                }
            }
        }

        /// <summary>
        /// Settles what to do once no breach is needed. It returns null if the pawn can reserve the
        /// rescue target, or the corpse holding it, in place on a map. Otherwise, when the target
        /// has a holder that is not another pawn of this lord, the pawn sprints to the holder with
        /// an unleash job. In every other case the lord is told the pawn reached its duty location,
        /// and null is returned.
        /// </summary>
        private Verse.AI.Job AfterBreaching(Pawn pawn)
        {
            Lord lord = pawn.GetLord();

            KUKKOLO_LordJob_OperationRecapture? lordJob = null;

            if (lord != null)
            {
                lordJob = lord.LordJob as KUKKOLO_LordJob_OperationRecapture;
            }
            
            Pawn targetCorpsePawn = null;

            if (pawn.Position.IsValid && pawn.Map != null && pawn.Map.lordManager != null && pawn.Map.lordManager.lords != null && lordJob != null)
            {
                if (lordJob.rescueTarget != null)
                {
                    targetCorpsePawn = lordJob.rescueTarget;

                    if(targetCorpsePawn != null)
                    {
                        if (targetCorpsePawn.Position.IsValid && targetCorpsePawn.Map != null && !targetCorpsePawn.Destroyed && Tool.CanReservePlus(pawn, targetCorpsePawn, 1, 1, null))
                        {
                            return null;
                        }
                    }

                    if (targetCorpsePawn.ParentHolder != null)
                    {
                        Corpse corpse = Tool.GetMyOwnerOrMe(targetCorpsePawn) as Corpse;

                        if (corpse != null)
                        {
                            if(corpse.Position.IsValid && corpse.Map != null && !corpse.Destroyed && Tool.CanReservePlus(pawn, corpse, 1, 1, null))
                            {
                                return null;
                            }
                        }

                        bool ignoreFireAndCollapse = true;

                        Thing ownerOrMe = Tool.GetMyOwnerOrMe(targetCorpsePawn);

                        Pawn? owner = ownerOrMe as Pawn;

                        if (ownerOrMe != null )
                        {
                            // A holder that is another member of this same lord is left alone, so
                            // no unleash job is aimed at an ally carrying the target.
                            if (ownerOrMe.Position.IsValid && ownerOrMe.Map != null && !ownerOrMe.Destroyed && owner != null && owner != targetCorpsePawn && lordJob.lord != null && lordJob.lord.ownedPawns != null && lordJob.lord.ownedPawns.Contains(owner))
                            {
                                ignoreFireAndCollapse = false;
                            }
                        }

                        if (ignoreFireAndCollapse && ownerOrMe != null)
                        {
                            if (ownerOrMe.Position.IsValid && ownerOrMe.Map != null && !ownerOrMe.Destroyed && Tool.CanReservePlus(pawn, ownerOrMe, 1, 1, null))
                            {
                                Verse.AI.Job unleashJob = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_Unleash, ownerOrMe);
                                unleashJob.locomotionUrgency = LocomotionUrgency.Sprint;
                                return unleashJob;
                            }
                        }
                    }
                }
            }
            if (lord != null)
            {
                lord.Notify_ReachedDutyLocation(pawn);
            }
            return null;
        }
    }
    /// <summary>
    /// Static per-map cache of Traverse objects over each map's pawn path pool, filled on first use
    /// in TryGiveJob.
    /// </summary>
    internal static class TraversePool
    {
        internal static Dictionary<Map, Traverse> traversePawnPathPoolDictionary = new Dictionary<Map, Traverse>();
    }
}
