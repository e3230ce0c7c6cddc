// Stand-in for the host game's Toils_Combat: the toils of aiming and casting a verb.
namespace Verse.AI
{
    public static partial class Toils_Combat
    {
        /// <summary>
        /// Has no init action here, so the actor does not move. The game's toil finds a cast
        /// position and paths the actor there.
        /// </summary>
        public static Toil GotoCastPosition(TargetIndex targetInd, TargetIndex castPositionInd = TargetIndex.None, bool closeIfDowned = false, float maxRangeFactor = 1f) => new Toil { debugName = "GotoCastPosition" };
        public static Toil CastVerb(TargetIndex targetInd, bool canHitNonTargetPawns = true) => CastVerb(targetInd, TargetIndex.None, canHitNonTargetPawns);
        public static Toil CastVerb(TargetIndex targetInd, TargetIndex destInd, bool canHitNonTargetPawns = true)
        {
            Toil toil = new Toil { debugName = "CastVerb" };
            toil.initAction = () => { Job job = toil.actor.jobs.curJob; job.verbToUse?.TryStartCastOn(job.GetTarget(targetInd)); };
            return toil;
        }
    }
}
