/*
 * Keeps members of a recapture lord following the member who is doing the recapture work.
 * FindPawnToEscort picks the followee, in this order: a member carrying the rescue target or its
 * corpse, then a member running the KUKKOLO_Deconstruct job, then the last member shooting from a
 * breaching firing position, and finally the first eligible member, which may be the follower
 * itself. GetRadius widens the follow distance as the lord grows, and TryGiveJob makes followers
 * sprint.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using UnityEngine;
using HarmonyLib;
using System;

namespace solleTec
{

    public class KUKKOLO_JobGiver_WanderNearBreacher : JobGiver_AIFollowPawn
    {
        protected override Pawn GetFollowee(Pawn pawn)
        {
            return FindPawnToEscort(pawn);
        }

        protected override float GetRadius(Pawn pawn)
        {
            // Example: a lord of 12 pawns follows at 9 to 11 cells; 50 or more pawns, or no lord,
            // gives 14 to 16.
            Lord lord = pawn.GetLord();

            if (lord != null && lord.ownedPawns != null)
            {
                int ownedPawnCount = lord.ownedPawns.Count();

                if(ownedPawnCount <= 9) { return UnityEngine.Random.Range(7f, 9f); }

                else if(ownedPawnCount <= 25) { return UnityEngine.Random.Range(9f, 11f); }

                else if (ownedPawnCount <= 49) { return UnityEngine.Random.Range(11f, 13f); }
            }

            return UnityEngine.Random.Range(14f, 16f);
        }

        protected override Verse.AI.Job TryGiveJob(Pawn pawn)
        {
            Pawn escortee = FindPawnToEscort(pawn);

            // Without any escort candidate no follow job is created.
            if (escortee == null) { return null; }

            // The base follow job is built from the follower, which resolves the escort target itself.
            Verse.AI.Job job = base.TryGiveJob(pawn);

            if(job != null)
            {
                job.locomotionUrgency = LocomotionUrgency.Sprint;
            }
            return job;
        }

        private static Pawn FindPawnToEscort(Pawn follower)
        {
            Lord lord = follower.GetLord();

            KUKKOLO_LordJob_OperationRecapture? lordJob = null;

            if (lord == null) { return null; }

            lordJob = lord.LordJob as KUKKOLO_LordJob_OperationRecapture;

            Pawn targetCorpsePawn = null;

            if (lordJob != null && lordJob.rescueTarget != null)
            {
                targetCorpsePawn = lordJob.rescueTarget;
            }

            // Eligible members have the KUKKOLO_OperationRecapture duty and are alive, not downed
            // and not in an aggressive mental state.
            List<Pawn> recapturePawns = lord.ownedPawns.Where(x => x != null && x.mindState != null && x.mindState.duty != null && x.mindState.duty.def != null && x.mindState.duty.def.defName == "KUKKOLO_OperationRecapture" && !x.Dead && !x.Downed && !x.InAggroMentalState).ToList();

            // Default followee is the first eligible member, even if it is the follower itself;
            // shooters found below replace it.
            Pawn pawn = recapturePawns.FirstOrDefault();

            foreach (Pawn item in recapturePawns)
            {
                if (item != follower)
                {
                    if (item.Position.IsValid && item.Map != null)
                    {
                        if (targetCorpsePawn != null && item.carryTracker != null)
                        {
                            // A carrier holding the target directly or inside a corpse wins at
                            // once, compared by thing ID.
                            if(item.carryTracker.CarriedThing != null &&  item.carryTracker.CarriedThing.thingIDNumber == targetCorpsePawn.thingIDNumber)
                            {
                                return item;
                            }
                            else if (item.carryTracker.CarriedThing is Corpse)
                            {
                                Corpse corpse = item.carryTracker.CarriedThing as Corpse;

                                if(corpse.InnerPawn != null && corpse.InnerPawn.thingIDNumber == targetCorpsePawn.thingIDNumber)
                                {
                                    return item;
                                }
                            }
                        }

                        if (item.CurJob != null && item.CurJob.def != null && item.CurJob.def.defName == "KUKKOLO_Deconstruct")
                        {
                            return item;
                        }

                        if (item.mindState != null && pawn != null)
                        {
                            var breachingTarget = item.mindState.breachingTarget;

                            // Later matches overwrite earlier ones, so the last shooter in list
                            // order is kept unless a carrier or deconstructor returns first.
                            if (breachingTarget != null && breachingTarget.firingPosition.IsValid
                                && item.CurJob != null && item.CurJob.def != null
                                && item.CurJob.def.defName == "UseVerbOnThing")
                            {
                                pawn = item;
                            }
                        }
                    }
                }
            }
            return pawn;
        }
    }
}
