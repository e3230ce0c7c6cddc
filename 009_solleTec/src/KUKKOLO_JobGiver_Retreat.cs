/*
 * Picks what a retreating member of a KUKKOLO_LordJob_OperationRecapture lord does about the
 * lord's rescue target, and only when an exit spot exists. In order, it carries the target out,
 * then its corpse, then the duty focus thing when this pawn is the one returned by GetMyOwnerOrMe.
 * When another lord member is the owner, it rescues a wounded companion or else follows that
 * member. Otherwise it unleashes the owner thing. It returns null when there is no such lord job,
 * no target, or no branch applies.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using System;

namespace solleTec
{
    public class KUKKOLO_JobGiver_Retreat : ThinkNode_JobGiver
    {
        protected override Job TryGiveJob(Pawn pawn)
        {
            Lord lord = LordUtility.GetLord(pawn);

            KUKKOLO_LordJob_OperationRecapture kkLordJob = null;
            if (lord != null)
            {
                kkLordJob = lord.LordJob as KUKKOLO_LordJob_OperationRecapture;
            }

            Pawn rescueTarget = null;

            IntVec3 exitSpot;
            // Looked up once; every branch below requires it, so without an exit spot the pawn
            // gets no job.
            bool exitFound = RCellFinder.TryFindBestExitSpot(pawn, out exitSpot);

            if (pawn.Position.IsValid && pawn.Map != null && pawn.Map.lordManager != null
                && pawn.Map.lordManager.lords != null && kkLordJob != null && kkLordJob.rescueTarget != null)
            {
                rescueTarget = kkLordJob.rescueTarget;

                // First choice: the target itself is on a map, not destroyed, and can be reserved
                // for one pawn with stack count one.
                if (exitFound && rescueTarget != null &&
                    rescueTarget.Position.IsValid && rescueTarget.Map != null &&
                    !rescueTarget.Destroyed &&
                    pawn.CanReservePlus(rescueTarget, 1, 1, null, false))
                {
                    Job job_A = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_ShoulderCarry, rescueTarget, exitSpot);
                    job_A.count = 1;
                    job_A.locomotionUrgency = LocomotionUrgency.Walk;
                    return job_A;
                }

                // The remaining options apply only when the target has a parent holder.
                if (rescueTarget.ParentHolder != null)
                {
                    // Second choice: a reservable corpse of the target, carried out the same way.
                    Corpse corpse = rescueTarget.GetMyOwnerOrMe() as Corpse;
                    if (exitFound && corpse != null
                        && corpse.Position.IsValid && corpse.Map != null &&
                        !corpse.Destroyed &&
                        pawn.CanReservePlus(corpse, 1, 1, null, false))
                    {
                        Job job_A = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_ShoulderCarry, corpse, exitSpot);
                        job_A.count = 1;
                        job_A.locomotionUrgency = LocomotionUrgency.Walk;
                        return job_A;
                    }

                    Thing ownerOrMe = rescueTarget.GetMyOwnerOrMe();
                    Pawn owner = ownerOrMe as Pawn;
                    // When this pawn is the owner, it carries its own duty focus thing instead of
                    // the target.
                    if (exitFound && ownerOrMe != null &&
                        ownerOrMe.Position.IsValid && ownerOrMe.Map != null &&
                        !ownerOrMe.Destroyed &&
                        owner != null && owner == pawn &&
                        pawn.mindState != null && pawn.mindState.duty != null &&
                        pawn.mindState.duty.focus.Thing != null)
                    {
                        Job job_A = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_ShoulderCarry,
                            pawn.mindState.duty.focus.Thing, exitSpot);
                        job_A.count = 1;
                        job_A.locomotionUrgency = LocomotionUrgency.Walk;
                        return job_A;
                    }

                    // When another pawn in this lord is the owner, the pawn helps elsewhere: it
                    // carries a wounded companion out or, failing that, stays close to the owner.
                    if (exitFound && ownerOrMe != null &&
                        ownerOrMe.Position.IsValid && ownerOrMe.Map != null &&
                        !ownerOrMe.Destroyed &&
                        owner != null && owner != pawn && owner != rescueTarget &&
                        kkLordJob.lord != null && kkLordJob.lord.ownedPawns != null &&
                        kkLordJob.lord.ownedPawns.Contains(owner))
                    {
                        Pawn wounded = KUKKOLO_JobGiver_Kidnap.ReachableWoundedCompanion(pawn);
                        if (wounded != null)
                        {
                            Job job_A = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_EscapeAndRescue);
                            job_A.targetA = wounded;
                            job_A.targetB = exitSpot;
                            job_A.count = 1;
                            job_A.locomotionUrgency = LocomotionUrgency.Walk;
                            return job_A;
                        }

                        // Jogs within 3 cells of the owner and re-checks after 50 ticks, so the
                        // think tree can switch jobs once something better applies.
                        Job job_B = JobMaker.MakeJob(JobDefOf.FollowClose, owner);
                        job_B.locomotionUrgency = LocomotionUrgency.Jog;
                        job_B.followRadius = 3f;
                        job_B.checkOverrideOnExpire = true;
                        job_B.expiryInterval = 50;
                        return job_B;
                    }

                    // Last choice: a reservable owner thing that no earlier branch took is opened
                    // with KUKKOLO_Unleash, with that thing as target A.
                    if (exitFound && ownerOrMe != null &&
                        ownerOrMe.Position.IsValid && ownerOrMe.Map != null &&
                        !ownerOrMe.Destroyed &&
                        pawn.CanReservePlus(ownerOrMe, 1, 1, null, false))
                    {
                        Job job_C = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_Unleash, ownerOrMe);
                        job_C.locomotionUrgency = LocomotionUrgency.Walk;
                        return job_C;
                    }
                }
            }
            return null;
        }
    }
}
