/*
 * Picks an exit-bound job for a pawn, and gives nothing at or below a move speed of 3.220 or when
 * no exit spot is found. It first carries out a pawn it already holds, or a reachable downed
 * companion, with KUKKOLO_EscapeAndRescue. Failing that it tries a vanilla kidnap within 9 cells,
 * then a theft within 30 cells when not in dangerous combat. Every job walks to the same exit
 * spot.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;

namespace solleTec
{
    public class KUKKOLO_JobGiver_Kidnap : ThinkNode_JobGiver
    {
        /// <summary>
        /// The minimum Moving capacity a searcher needs before it will look for a companion to
        /// carry.
        /// </summary>
        private const float MOVING_CAPACITY_THRESHOLD = 0.8f;
        private const float NEAR_RADIUS = 10f;
        private const float FAR_RADIUS = 20f;

        protected override Job TryGiveJob(Pawn pawn)      
        {
            // Slow pawns get no job from this node, so a later node in the think tree decides for
            // them.
            if(pawn.GetStatValue(StatDefOf.MoveSpeed, true) <= 3.220){
                return null;
            }
            IntVec3 exitSpot;
            if (!RCellFinder.TryFindBestExitSpot(pawn, out exitSpot))
            {
                return null;
            }
            Pawn kidnapee = null;
            // A pawn already being carried is reused as the target, so an interrupted carry
            // resumes rather than picking someone new.
            if (pawn.carryTracker != null && pawn.carryTracker.CarriedThing != null && pawn.carryTracker.CarriedThing is Pawn)
            {
                kidnapee = (Pawn)pawn.carryTracker.CarriedThing;
            }
            else
            {
                kidnapee = ReachableWoundedCompanion(pawn);
            }
            if (kidnapee != null)
            {
                Job job = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_EscapeAndRescue);
                job.targetA = kidnapee;
                job.targetB = exitSpot;
                job.count = 1;
                job.locomotionUrgency = LocomotionUrgency.Walk;
                return job;
            }
            else if (KidnapAIUtility.TryFindGoodKidnapVictim(pawn, 9f, out kidnapee) && kidnapee != null)
            {
                Job kidnapJob = JobMaker.MakeJob(JobDefOf.Kidnap);
                kidnapJob.targetA = kidnapee;
                kidnapJob.targetB = exitSpot;
                kidnapJob.count = 1;
                kidnapJob.locomotionUrgency = LocomotionUrgency.Walk;
                return kidnapJob;
            }
            Thing loot;
            if (StealAIUtility.TryFindBestItemToSteal(pawn.Position, pawn.Map, 30f, out loot, pawn, null) && !pawn.InDangerousCombat())
            {
                Job stealJob = JobMaker.MakeJob(JobDefOf.Steal);
                stealJob.targetA = loot;
                stealJob.targetB = exitSpot;
                // Caps the amount at what capacity allows by volume. For example, capacity 75 and
                // volume 0.5 per unit allow 150 units, so a stack of 40 takes all 40 and a stack
                // of 200 takes 150.
                stealJob.count = Mathf.Min(loot.stackCount, (int)(pawn.GetStatValue(StatDefOf.CarryingCapacity) / loot.def.VolumePerUnit));
                stealJob.locomotionUrgency = LocomotionUrgency.Walk;
                return stealJob;
            }
            return null;
        }
        /// <summary>
        /// Returns null unless the searcher is on a map and has Moving capacity of at least 0.8.
        /// Candidates are living, spawned pawns of the searcher's faction that have a guest
        /// tracker, are downed, and can be reserved and reached. The first pass takes the first
        /// candidate within 10 cells and the second the first within 20, so with A at 15 cells
        /// listed before B at 8 cells, B is returned.
        /// </summary>
        public static Pawn ReachableWoundedCompanion(Pawn searcher)
        {
            if (!searcher.Position.IsValid ||
                searcher.Map == null ||
                searcher.Map.thingGrid == null ||
                searcher.health == null ||
                PawnCapacityUtility.CalculateCapacityLevel(
                    searcher.health.hediffSet, PawnCapacityDefOf.Moving) < MOVING_CAPACITY_THRESHOLD)
            {
                return null;
            }

            var pawns = searcher.Map.mapPawns.SpawnedPawnsInFaction(searcher.Faction)
                .Where(x => !x.Dead)
                .ToList();

            // 優先1: 近く(10m以内) + Downed
            for (int i = 0; i < pawns.Count; i++)
            {
                var pawn = pawns[i];
                if (pawn.guest == null) continue;
                if (!searcher.CanReserveAndReach(pawn, PathEndMode.OnCell, Danger.Deadly)) continue;
                if (!pawn.Downed) continue;
                if (!pawn.Position.IsValid || pawn.Map == null) continue;

                // Straight-line distance in cells between the two positions.
                float d = (float)(pawn.Position - searcher.Position).LengthHorizontal;
                if (d <= NEAR_RADIUS)
                    return pawn;
            }

            // 優先2: 遠く(20m以内) + Downed
            for (int i = 0; i < pawns.Count; i++)
            {
                var pawn = pawns[i];
                if (pawn.guest == null) continue;
                if (!searcher.CanReserveAndReach(pawn, PathEndMode.OnCell, Danger.Deadly)) continue;
                if (!pawn.Downed) continue;
                if (!pawn.Position.IsValid || pawn.Map == null) continue;

                float d = (float)(pawn.Position - searcher.Position).LengthHorizontal;
                if (d <= FAR_RADIUS)
                    return pawn;
            }

            return null;
        }
    }
}
