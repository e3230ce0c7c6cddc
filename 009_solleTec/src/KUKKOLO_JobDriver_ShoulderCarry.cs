/*
 * Carries a pawn, or the corpse that holds it, to an exit cell and takes it off the map.
 * TryMakePreToilReservations turns target A into rescueTarget and possibly corpse, and the
 * TargetThing property decides each time it is read which of the two is on a map. Once the pawn
 * has died it switches to the corpse. The toils either jump straight to the exit walk when the
 * carrier already holds the thing, or walk to it, rewrite target A, force a reservation, pick it
 * up and post a message. They then walk to target B, exit when standing on an edge or exit cell,
 * and send the lord a memo. The player cannot interrupt the job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace solleTec
{
    public class KUKKOLO_JobDriver_ShoulderCarry : JobDriver
    {
        /// <summary>
        /// Filled once from target A; rescueTarget and corpse are derived from it at the same
        /// moment.
        /// </summary>
        private Thing targetThing;
        /// <summary>
        /// The pawn being carried: target A itself, or the inner pawn when target A was a corpse.
        /// </summary>
        private Pawn rescueTarget;
        /// <summary>
        /// Holds the rescue pawn's corpse while that pawn is dead; TargetThing clears it whenever
        /// the pawn is alive.
        /// </summary>
        private Corpse corpse;
        /// <summary>
        /// Returns the rescue pawn while its position is valid and its Map is set, otherwise the
        /// corpse under the same test, otherwise null. For example, if target A was a living pawn
        /// that later died and no longer passes the test, the corpse found through ParentHolder is
        /// returned instead.
        /// </summary>
        private Thing TargetThing
        {
            get
            {
                if (targetThing == null)
                {
                    targetThing = job.GetTarget(TargetIndex.A).Thing;
                    if (targetThing is Pawn)
                    {
                        rescueTarget = (Pawn)targetThing;
                    }
                    else if (targetThing is Corpse)
                    {
                        corpse = (Corpse)targetThing;
                        rescueTarget = corpse.InnerPawn;
                    }
                }

                if (rescueTarget != null)
                {
                    // For a dead pawn the corpse is re-read from its current parent holder, so a
                    // corpse made after the job was created is still found.
                    if (rescueTarget.Dead)
                    {
                        IThingHolder parentHolder = rescueTarget.ParentHolder;

                        if (parentHolder is Corpse)
                        {
                            corpse = (Corpse)parentHolder;
                        }
                    }
                    else
                    {

                        // A living pawn has no corpse, and clearing the cache stops a stale corpse
                        // from being returned after the pawn check fails.
                        corpse = null;
                    }
                }

                if (rescueTarget != null)
                {
                    if (rescueTarget.Position.IsValid && rescueTarget.Map != null)
                    {
                        return rescueTarget;
                    }
                }

                if (corpse != null)
                {
                    if (corpse.Position.IsValid && corpse.Map != null)
                    {
                        return corpse;
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// Uses the translated custom report with the target's short name only while the carrier
        /// actually holds the living pawn, or holds the corpse of a dead one. Before pickup, or for
        /// an unnamed pawn, the base report is shown.
        /// </summary>
        public override string GetReport()
        {
            if (rescueTarget != null)
            {
                if (!rescueTarget.Dead)
                {
                    if (pawn.carryTracker != null && pawn.IsCarryingThing(rescueTarget) && rescueTarget.Name != null)
                    {
                        return "KUKKOLO_JobDriver_ShoulderCarry_GetReport".Translate(rescueTarget.Name.ToStringShort);
                    }
                }
                else
                {
                    if (corpse != null && pawn.carryTracker != null && pawn.IsCarryingThing(corpse) && rescueTarget.Name != null)
                    {
                        return "KUKKOLO_JobDriver_ShoulderCarry_GetReport".Translate(rescueTarget.Name.ToStringShort);
                    }
                }
            }
            return base.GetReport();
        }
        /// <summary>
        /// Resolves target A eagerly so TargetThing has rescueTarget and corpse to work from. It
        /// then reserves whatever TargetThing returns for one pawn with a stack count of one, and
        /// returns false when there is no job or the reservation is refused.
        /// </summary>
        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            if (job == null)
            {
                return false;
            }
            targetThing = job.GetTarget(TargetIndex.A).Thing;
            if (targetThing is Pawn)
            {
                rescueTarget = (Pawn)targetThing;
            }
            else if (targetThing is Corpse)
            {
                corpse = (Corpse)targetThing;
                rescueTarget = corpse.InnerPawn;
            }

            if (pawn.Reserve(TargetThing, job, 1, 1, null, false))
            {
                return true;
            }

            return false;
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            ToilFailConditions.FailOnDestroyedOrNull<KUKKOLO_JobDriver_ShoulderCarry>(this, TargetIndex.A);
            // TargetThing is read here once, when the toils are built, so this walk paths to that
            // thing; the FailOn checks below read the property afresh on each check.
            Toil goTo = GotoThing(TargetThing, PathEndMode.ClosestTouch);
            Toil startCarrying = Toils_Haul.StartCarryThing(TargetIndex.A, false, false, false);
            Toil goToExit = Toils_Goto.GotoCell(TargetIndex.B, PathEndMode.OnCell);
            // Checked every tick of the exit walk, so the pawn leaves as soon as it stands on any
            // exit cell on the way, not only on target B. It leaves toward the nearest map edge
            // and may join or form a caravan.
            goToExit.AddPreTickAction(delegate
            {
                if (base.Map.exitMapGrid.IsExitCell(pawn.Position))
                {
                    pawn.ExitMap(allowedToJoinOrCreateCaravan: true, CellRect.WholeMap(Map).GetClosestEdge(pawn.Position));
                }
            });
            // Ends the walk when the job demands a caravan and the pawn cannot join or create one
            // right now.
            goToExit.FailOn(() => job.failIfCantJoinOrCreateCaravan && !CaravanExitMapUtility.CanExitMapAndJoinOrCreateCaravanNow(pawn));
            // When the carrier already holds the target, for example after the job restarted
            // mid-carry, it skips the approach, reservation, pickup and message and goes straight
            // to goToExit.
            yield return Toils_Jump.JumpIf(goToExit, () => pawn.IsCarryingThing(TargetThing));
            // Ends the job if the current target has vanished, left its map, despawned or been
            // destroyed while the pawn walks to it.
            yield return goTo.FailOn(() => TargetThing == null || TargetThing.Map == null || !TargetThing.Spawned || TargetThing.Destroyed);
            // Writes the thing resolved at build time into target A. StartCarryThing reads
            // TargetIndex.A, so it then picks up that same thing, the corpse rather than its inner
            // pawn when the pawn is dead.
            yield return SetTargetA(TargetThing);
            // Reserves for one pawn and the whole stack, clearing other factions' claims if
            // needed; the same vanish checks as the approach apply.
            yield return ReservePlus(TargetThing, 1, -1, null)
                .FailOn(() => TargetThing == null || TargetThing.Map == null || !TargetThing.Spawned || TargetThing.Destroyed);
            yield return startCarrying;
            // Posts a caution message about the picked-up target, naming it by short name or
            // falling back to "Prisoner" when it has no name.
            Toil toil = Toils_General.DoAtomic(delegate
            {
                if (rescueTarget != null)
                {
                    Messages.Message("KUKKOLO_TargetRecaptured".Translate(
                   rescueTarget.Name != null ? rescueTarget.Name.ToStringShort : "Prisoner"),
                    rescueTarget, MessageTypeDefOf.CautionInput);
                }
            });
            yield return toil;
            yield return goToExit;

            // Runs on arrival at target B. The pawn exits only if it stands on the map edge or an
            // exit cell; otherwise the toil just completes and the job ends on the map.
            Toil finalize = ToilMaker.MakeToil("MakeNewToils");
            finalize.initAction = delegate
            {
                if (pawn.Position.OnEdge(pawn.Map) || pawn.Map.exitMapGrid.IsExitCell(pawn.Position))
                {
                    // The lord is fetched before ExitMap so the reference is already in hand when
                    // the memo is sent after the pawn has left.
                    Lord lord = pawn.GetLord();
                    pawn.ExitMap(allowedToJoinOrCreateCaravan: true, CellRect.WholeMap(Map).GetClosestEdge(pawn.Position));
                    if (lord != null)
                    {
                        lord.ReceiveMemo("transitionToExitMap");
                    }
                }
            };

            finalize.FailOn(() => job.failIfCantJoinOrCreateCaravan && !CaravanExitMapUtility.CanExitMapAndJoinOrCreateCaravanNow(pawn));

            // Completes in the same tick it starts.
            finalize.defaultCompleteMode = ToilCompleteMode.Instant;
            yield return finalize;
        }
        /// <summary>
        /// Walks to a fixed Thing captured when the toil is built rather than to a target index. It
        /// starts a path only if that thing exists with a valid position and a map, finishes on
        /// pather arrival, and fails if the thing is despawned or null.
        /// </summary>
        private static Toil GotoThing(Thing thing, PathEndMode peMode)
        {
            Toil toil = ToilMaker.MakeToil("GotoThing");
            toil.initAction = delegate
            {
                if (thing != null)
                {
                    if (thing.Position.IsValid && thing.Map != null)
                    {
                        toil.actor.pather.StartPath(thing, peMode);
                    }
                }
            };
            toil.defaultCompleteMode = ToilCompleteMode.PatherArrival;
            toil.FailOnDespawnedOrNullByThing(thing);
            return toil;
        }
        /// <summary>
        /// Only rewrites target A when the actor's current job def is named KUKKOLO_ShoulderCarry;
        /// in any other job the toil does nothing. It is atomic with the previous toil, so it runs
        /// right after arrival with no interruption between them.
        /// </summary>
        public static Toil SetTargetA(Thing thing)
        {
            Toil toil = ToilMaker.MakeToil("SetTargetA");
            toil.initAction = delegate
            {
                if (toil.actor != null && toil.actor.jobs != null && toil.actor.jobs.curJob != null &&
                    toil.actor.jobs.curJob.def != null && toil.actor.jobs.curJob.def.defName == "KUKKOLO_ShoulderCarry")
                {
                    toil.actor.jobs.curJob.targetA = new LocalTargetInfo(thing);
                }
            };
            toil.atomicWithPrevious = true;
            return toil;
        }
        /// <summary>
        /// Does nothing if the actor already holds a reservation on the thing for its current job.
        /// Otherwise, when a normal reservation would be refused, it first clears reservations on
        /// that thing held by pawns of other factions, then reserves. If that still fails, the
        /// current job ends as Incompletable.
        /// </summary>
        private static Toil ReservePlus(Thing thing, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null)
        {
            Toil toil = ToilMaker.MakeToil("ReservePlus");
            toil.initAction = delegate
            {
                if (thing != null && toil != null && toil.actor != null && toil.actor.CurJob != null)
                {
                    if (!toil.actor.HasReserved(thing, toil.actor.CurJob))
                    {
                        if (toil.actor.Position.IsValid && toil.actor.Map != null &&
                            toil.actor.Map.reservationManager != null &&
                            !toil.actor.Map.reservationManager.CanReserve(toil.actor, thing, maxPawns, stackCount, layer, false))
                        {
                            // Walks the reservation list from the end and re-checks the count at
                            // each step, because ClearReservationsForJob removes entries from this
                            // same list and can leave the index past its end.
                            for (int i = toil.actor.Map.reservationManager.ReservationsReadOnly.Count() - 1; i >= 0; i--)
                            {
                                if (i >= toil.actor.Map.reservationManager.ReservationsReadOnly.Count())
                                {
                                    continue;
                                }
                                if (toil.actor.Map.reservationManager.ReservationsReadOnly[i].Target != null)
                                {
                                    // Only a claimant of a different faction loses its
                                    // reservations, and all of that claimant's reservations for
                                    // the job go, not just this one. A same-faction claim stays,
                                    // so the Reserve below still fails against a teammate.
                                    if (toil.actor.Map.reservationManager.ReservationsReadOnly[i].Target.Thing == thing
                                        && toil.actor.Map.reservationManager.ReservationsReadOnly[i].Claimant != null
                                        && toil.actor.Map.reservationManager.ReservationsReadOnly[i].Claimant.Faction != toil.actor.Faction
                                        && toil.actor.Map.reservationManager.ReservationsReadOnly[i].Job != null
                                        && toil.actor.Map.reservationManager.ReservationsReadOnly[i].Claimant != null)
                                    {
                                        toil.actor.Map.reservationManager.ReservationsReadOnly[i].Claimant.ClearReservationsForJob(toil.actor.Map.reservationManager.ReservationsReadOnly[i].Job);
                                    }
                                }
                            }
                        }
                        if (!toil.actor.Reserve(thing, toil.actor.CurJob, maxPawns, stackCount, layer, false))
                        {
                            toil.actor.jobs.EndCurrentJob(JobCondition.Incompletable);
                        }
                    }
                }
            };
            toil.defaultCompleteMode = ToilCompleteMode.Instant;
            toil.atomicWithPrevious = true;
            return toil;
        }
        /// <summary>
        /// The player cannot interrupt the carry once it has started.
        /// </summary>
        public override bool PlayerInterruptable
        {
            get
            {
                return false;
            }
        }
    }
}
