using System;
using RimWorld;
using UnityEngine;
using Verse;
using Convert = System.Convert;

namespace ZaltaBex
{
	internal class JobDriver_PlayDarts : JobDriver_WatchBuilding
	{
		private const int throwDartInterval = 400;

		public static void ThrowDart(Pawn thrower, IntVec3 targetCell)
		{
			// No dart is spawned when the cell takes no motes and the low-priority mote budget is
			// full.
			var flag = thrower.Position.ShouldSpawnMotesAt(thrower.Map) ||
			           !thrower.Map.moteCounter.SaturatedLowPriority;
			if (flag)
			{
				var num = 5f;
				var vector = targetCell.ToVector3Shifted();
				vector.z += 0.6f;
				ThingDef mote_FlyingDart = ThingDefOf.Mote_FlyingDart;
				var moteThrown = (MoteThrown) ThingMaker.MakeThing(mote_FlyingDart);
				moteThrown.Scale = 0.5f;
				moteThrown.rotationRate = 0.05f;
				moteThrown.exactPosition = thrower.DrawPos;
				moteThrown.exactRotation = (vector - moteThrown.exactPosition).AngleFlat();
				moteThrown.SetVelocity((vector - moteThrown.exactPosition).AngleFlat(), num);
				moteThrown.MoveAngle = (vector - moteThrown.exactPosition).AngleFlat();
				// airTimeLeft is the horizontal distance divided by 5.2, e.g. 10.4 gives 2.
				moteThrown.airTimeLeft = (moteThrown.exactPosition - vector).MagnitudeHorizontal() / (num + 0.2f);
				GenSpawn.Spawn(moteThrown, thrower.Position, thrower.Map);
			}
		}

		protected override void WatchTickAction()
		{
			// Higher Shooting throws more often: 400 - 10 × level, so level 0 throws every 400
			// ticks and level 20 every 200.
			var flag = pawn.IsHashIntervalTick(throwDartInterval - Convert.ToInt32(pawn.skills.GetSkill(SkillDefOf.Shooting).Level) *
			                                   10);
			var flag2 = flag;
			if (flag2)
			{
				ThrowDart(pawn, TargetA.Cell);
			}

			base.WatchTickAction();
		}
	}
}
