// Stand-in for the host game's JobGiver_AIFollowPawn: a pawn keeps near another pawn.
namespace Verse.AI
{
    public abstract partial class JobGiver_AIFollowPawn : ThinkNode_JobGiver
    {
        protected abstract Pawn GetFollowee(Pawn pawn);
        protected abstract float GetRadius(Pawn pawn);
        protected virtual int FollowJobExpireInterval => 140;
        protected override Job TryGiveJob(Pawn pawn)
        {
            Pawn followee = GetFollowee(pawn);
            // No reach check here, unlike the game.
            if (followee == null || !followee.Spawned) return null;
            if (pawn.Position.DistanceTo(followee.Position) <= GetRadius(pawn)) return null;
            Job job = JobMaker.MakeJob(RimWorld.JobDefOf.Follow, followee);
            job.expiryInterval = FollowJobExpireInterval;
            return job;
        }
    }
}
