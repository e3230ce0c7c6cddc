/*
 * Scales attack cooldown for education fights. A pawn on the KUKKOLO_PrisonerEducation job,
 * attacking a target in education interaction mode, gets a quarter of the cooldown. A pawn that is
 * itself in education mode and attacks a player-faction pawn gets three times the cooldown, or ten
 * times once its loyalty crack hediff reaches 0.8 severity.
 */
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace solleTec
{
	[HarmonyPatch(typeof(VerbProperties))]
	internal class Patch_VerbProperties
	{
		// 产生疲劳
		[HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(VerbProperties), nameof(VerbProperties.AdjustedCooldown), new[] { typeof(Verb), typeof(Pawn) })]
		private static void AdjustedCooldown_Postfix(ref float __result, Verb ownerVerb, Pawn attacker)
		{
			if (attacker != null && ownerVerb != null)
			{
				if (attacker.CurJob?.def != null && attacker.CurJob.def.defName == KUKKOLO_DefOf.KUKKOLO_PrisonerEducation.defName)
				{
					if (ownerVerb.CurrentTarget != null && ownerVerb.CurrentTarget.Thing is Pawn)
					{
						if (ownerVerb.CurrentTarget.Pawn.guest != null && ownerVerb.CurrentTarget.Pawn.guest.interactionMode != null && ownerVerb.CurrentTarget.Pawn.guest.interactionMode.defName == KUKKOLO_DefOf.KUKKOLO_EducationMode.defName)
						{
							// For example, a 2-second cooldown becomes 0.5. The return skips the
							// attacker-in-education-mode check below.
							__result /= 4f;
							return;
						}
					}
				}

				if (attacker.guest != null && attacker.guest.interactionMode != null && attacker.guest.interactionMode.defName == KUKKOLO_DefOf.KUKKOLO_EducationMode.defName)
				{
					if (ownerVerb.CurrentTarget != null && ownerVerb.CurrentTarget.Thing is Pawn)
					{
						if (ownerVerb.CurrentTarget.Pawn.Faction != null && ownerVerb.CurrentTarget.Pawn.Faction.IsPlayer)
						{
							if (attacker.health != null && attacker.health.hediffSet != null && attacker.health.hediffSet.hediffs != null)
							{
								// Only the first hediff with the crack's defName is considered.
								Hediff crack = attacker.health.hediffSet.hediffs.Where(x => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.defName).FirstOrDefault();

								if (crack != null && crack.Severity >= 0.8f)
								{
									// The tenfold penalty replaces the threefold one instead of
									// stacking with it. For example, a 2-second cooldown becomes
									// 20, not 60.
									__result *= 10f;
									return;
								}
							}

							__result *= 3f;
						}
					}
				}
			}
		}
	}
}
