/*
 * When the insomnia hediff is created on a pawn, it interrupts the pawn and pushes it into a short
 * sad-wander mental break. It then gives the pawn a nightmare memory. All of this runs once, in
 * PostMake.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace solleTec
{
	public class KUKKOLO_Hediff_InsomniaDueToNightmare : HediffWithComps
	{
		public override void PostMake()
		{
			base.PostMake();
			if (pawn != null)
			{
				// The break is only attempted when the pawn is not already in a mental state. The
				// memory below is still added in either case.
				if (pawn.mindState != null && pawn.mindState.mentalStateHandler != null && !pawn.InMentalState)
				{
					if (pawn.mindState.priorityWork != null && pawn.jobs != null)
					{
						// Queued and current work are dropped first, so the pawn does not go back
						// to a forced job once the break starts.
						pawn.mindState.priorityWork.ClearPrioritizedWorkAndJobQueue();

						pawn.jobs.EndCurrentJob(JobCondition.InterruptForced);
					}

					pawn.mindState.mentalStateHandler.TryStartMentalState(MentalStateDefOf.Wander_Sad, null, true,
						false, null, true, true);

					if (pawn.mindState.mentalStateHandler.CurState != null && 
					    pawn.mindState.mentalStateHandler.CurState.def != null &&
					    pawn.mindState.mentalStateHandler.CurState.def.defName == MentalStateDefOf.Wander_Sad.defName)
					{
						// The state is looked up again and matched by def name, because
						// TryStartMentalState can fail. Only a started Wander_Sad is capped,
						// ending after 5000 ticks.
						pawn.mindState.mentalStateHandler.CurState.forceRecoverAfterTicks = 5000;
					}
				}

				if (pawn.needs != null && pawn.needs.mood != null && pawn.needs.mood.thoughts != null && 
				    pawn.needs.mood.thoughts.memories != null)
				{
					pawn.needs.mood.thoughts.memories.TryGainMemory(Tool.Nightmare());
				}
			}
		}
	}
}
