/*
 * While a pawn uses the punching bag, plays a punch hit or miss sound with even odds on an
 * irregular interval that shortens as Melee skill rises.
 */
using System;
using RimWorld;
using Verse;
using Verse.Sound;
using Convert = System.Convert;

namespace ZaltaBex
{
	public class JobDriver_PlayPunchingBag : JobDriver_WatchBuilding
	{
		private const int PunchSoundInterval = 400;

		protected override void WatchTickAction()
		{
			var Rnd = new Random();
			// The interval is 400 plus a draw of 0 to 99, minus ten per Melee level. For example,
			// level 20 with a draw of 50 gives 250 ticks.
			if (pawn.IsHashIntervalTick(PunchSoundInterval + Rnd.Next(0, 100) - Convert.ToInt32(pawn.skills.GetSkill(SkillDefOf.Melee).Level) *
			                                   10))
			{
				if (Rnd.Next(0, 2) == 1)
				{
					RimWorld.SoundDefOf.Pawn_Melee_Punch_Miss.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
				}
				else
				{
					RimWorld.SoundDefOf.Pawn_Melee_Punch_HitPawn.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map));
				}
			}

			base.WatchTickAction();
		}
	}
}
