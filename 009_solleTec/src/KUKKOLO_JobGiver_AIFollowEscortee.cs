/*
 * Takes the base escort-following job and, when there is one, makes the pawn sprint.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace solleTec;

public class KUKKOLO_JobGiver_AIFollowEscortee : JobGiver_AIFollowEscortee
{
	protected override Job TryGiveJob(Pawn pawn)
	{
		var job = base.TryGiveJob(pawn);
        if (job != null)
        {
            job.locomotionUrgency = LocomotionUrgency.Sprint;
        }
        return job;
	}
}
