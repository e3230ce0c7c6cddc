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
			var flag = pawn.IsHashIntervalTick(400 + Rnd.Next(0, 100));
			if (flag)
			{
				// Same as the industrial computer, but each later hit adds 0.08, twice its rate,
				// and only one sound plays.
				var firstHediffOfDef = pawn.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.Computer_LearningBoost, false);
				var flag2 = firstHediffOfDef == null;
				if (flag2)
				{
					pawn.health.AddHediff(HediffDefOf.Computer_LearningBoost);
				}
				else
				{
					firstHediffOfDef.Severity += 0.08f;
				}

				SoundDefOf.Computer_SFXOne.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
			}

			base.WatchTickAction();
		}
	}
}
