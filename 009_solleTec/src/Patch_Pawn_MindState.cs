/*
 * When a prisoner with no current mental state takes damage from a pawn doing the
 * KUKKOLO_PrisonerEducation job, the prisoner's queued work and current job are dropped. A
 * KUKKOLO_Resistance mental state is then forced, targeting the attacker. Separately, pawns on the
 * shoulder-carry or escape-and-rescue jobs skip the original reaction to an exploder about to go
 * off.
 */
using HarmonyLib;
using Verse;
using Verse.AI;

namespace solleTec
{
	[HarmonyPatch(typeof(Pawn_MindState))]
	internal class Patch_Pawn_MindState
	{
		// 攻击奴隶导致抗拒
		[HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(Pawn_MindState), nameof(Pawn_MindState.Notify_DamageTaken))]
		private static void Notify_DamageTaken_Postfix(DamageInfo dinfo, Pawn ___pawn)
		{
			if (dinfo.Instigator != null && dinfo.Instigator is Pawn instigator)
			{
				// Requiring CurStateDef to be null leaves a prisoner who is already in any mental
				// state alone.
				if (___pawn != null && ___pawn.IsPrisoner && ___pawn.mindState?.mentalStateHandler != null && ___pawn.mindState.mentalStateHandler.CurStateDef == null
					&& instigator != null && instigator.CurJobDef != null && instigator.CurJobDef.defName == KUKKOLO_DefOf.KUKKOLO_PrisonerEducation.defName)
				{
					// Both the clearing and the job ending are skipped if either priorityWork or
					// jobs is null; the mental state is still attempted.
					if (___pawn.mindState?.priorityWork != null && ___pawn.jobs != null)
					{
						___pawn.mindState.priorityWork.ClearPrioritizedWorkAndJobQueue();
						___pawn.jobs.EndCurrentJob(JobCondition.InterruptForced);
					}

					___pawn.mindState.mentalStateHandler.TryStartMentalState(KUKKOLO_DefOf.KUKKOLO_Resistance, null, true, false, null, true, true, false);

					// TryStartMentalState can fail. The target is set only if the current state
					// really is Resistance and has the KUKKOLO_MentalState_Resistance class.
					if (___pawn.mindState.mentalStateHandler.CurState != null && ___pawn.mindState.mentalStateHandler.CurState.def != null && ___pawn.mindState.mentalStateHandler.CurState.def.defName == KUKKOLO_DefOf.KUKKOLO_Resistance.defName)
					{
						if (___pawn.mindState.mentalStateHandler.CurState is KUKKOLO_MentalState_Resistance resistance)
						{
							resistance.enemyTarget = instigator;
						}
					}
				}
			}
		}

		// 限制搬运士兵状态被打断
		[HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(Pawn_MindState), nameof(Pawn_MindState.Notify_DangerousExploderAboutToExplode))]
		private static bool CheckForJobOverride_Prefix(Pawn ___pawn)
		{
			try
			{
				if (___pawn != null && ___pawn.jobs != null && ___pawn.jobs.curJob != null && ___pawn.jobs.curJob.def != null)
				{
					if (___pawn.jobs.curJob.def.defName == "KUKKOLO_ShoulderCarry" || ___pawn.jobs.curJob.def.defName == "KUKKOLO_EscapeAndRescue")
					{
						// Returning false skips the original method, so these two carry jobs are
						// not interrupted by the exploder warning.
						return false;
					}
				}
				return true;
			}
			catch (System.Exception ex)
			{
				Log.Warning(" threw exception in Patch_Pawn_MindState.CheckForJobOverride_Prefix " + ex.ToString());
				// On error the prefix returns true, so the original method runs.
				return true;
			}
		}
	}
}
