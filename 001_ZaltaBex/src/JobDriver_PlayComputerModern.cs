/*
 * Follows the industrial computer routine, but with a 0.08 severity step and a single sound, so
 * the boost rises twice as much per check.
 */
using System;
using RimWorld;
using Verse;
using Verse.Sound;

namespace ZaltaBex
{
	public class JobDriver_PlayComputerModern : JobDriver_WatchBuilding
	{
		protected override void WatchTickAction()
		{
			var Rnd = new Random();
			if (pawn.IsHashIntervalTick(400 + Rnd.Next(0, 100)))
			{
				var learningBoost = pawn.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.Computer_LearningBoost, false);
				if (learningBoost == null)
				{
					pawn.health.AddHediff(HediffDefOf.Computer_LearningBoost);
				}
				else
				{
					learningBoost.Severity += 0.08f;
				}

				SoundDefOf.Computer_SFXOne.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
			}

			base.WatchTickAction();
		}
	}
}
