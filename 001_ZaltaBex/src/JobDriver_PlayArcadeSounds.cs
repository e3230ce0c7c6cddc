/*
 * While a pawn uses the arcade, plays one of four arcade sounds at random at the pawn's cell on an
 * irregular interval. It then runs the normal watch tick.
 */
using System;
using RimWorld;
using Verse;
using Verse.Sound;

namespace ZaltaBex
{
	public class JobDriver_PlayArcadeSounds : JobDriver_WatchBuilding
	{
		private const int ArcadeSoundInterval = 200;

		protected override void WatchTickAction()
		{
			var Rnd = new Random();
			// A fresh interval between 400 and 499 is drawn on every tick, so the hash check fires
			// irregularly rather than on a fixed period.
			if (pawn.IsHashIntervalTick(400 + Rnd.Next(0, 100)))
			{
				// Next(0, 4) yields 0 to 3, and 0 falls to the default case, which plays the first
				// sound.
				switch (Rnd.Next(0, 4))
				{
					case 1:
						SoundDefOf.Arcade_SFXTwo.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
						break;
					case 2:
						SoundDefOf.Arcade_SFXThree.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
						break;
					case 3:
						SoundDefOf.Arcade_SFXFour.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
						break;
					default:
						SoundDefOf.Arcade_SFXOne.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
						break;
				}
			}

			base.WatchTickAction();
		}
	}
}
