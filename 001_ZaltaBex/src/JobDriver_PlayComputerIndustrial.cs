/*
 * During computer use, on an irregular check every 400 to 499 ticks, adds the learning-boost
 * hediff or raises its severity by 0.04. It then plays one of two computer sounds with even odds.
 */
using System;
using RimWorld;
using Verse;
using Verse.Sound;

namespace ZaltaBex
{
	public class JobDriver_PlayComputerIndustrial : JobDriver_WatchBuilding
	{
		protected override void WatchTickAction()
		{
			var Rnd = new Random();
			if (pawn.IsHashIntervalTick(400 + Rnd.Next(0, 100)))
			{
				var learningBoost = pawn.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.Computer_LearningBoost, false);
				// The first check only adds the hediff at its starting severity. The 0.04 step
				// applies from the next check on.
				if (learningBoost == null)
				{
					pawn.health.AddHediff(HediffDefOf.Computer_LearningBoost);
				}
				else
				{
					learningBoost.Severity += 0.04f;
				}

				if (Rnd.Next(0, 2) == 1)
				{
					SoundDefOf.Computer_SFXTwo.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
				}
				else
				{
					SoundDefOf.Computer_SFXOne.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
				}
			}

			base.WatchTickAction();
		}
	}
}
