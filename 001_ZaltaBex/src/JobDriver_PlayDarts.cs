/*
 * While a pawn plays darts, throws a dart mote from the pawn toward the target cell, more often at
 * higher Shooting skill. ThrowDart sets the mote's angle, speed and air time so it flies from the
 * pawn's draw position to a point just above the target cell's centre.
 */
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
			// The mote spawns if either the cell allows motes or low-priority motes are not
			// saturated; it is skipped only when both fail.
			if (thrower.Position.ShouldSpawnMotesAt(thrower.Map) ||
			    !thrower.Map.moteCounter.SaturatedLowPriority)
			{
				var speed = 5f;
				var targetPos = targetCell.ToVector3Shifted();
				targetPos.z += 0.6f;
				var moteThrown = (MoteThrown) ThingMaker.MakeThing(ThingDefOf.Mote_FlyingDart);
				moteThrown.Scale = 0.5f;
				moteThrown.rotationRate = 0.05f;
				moteThrown.exactPosition = thrower.DrawPos;
				moteThrown.exactRotation = (targetPos - moteThrown.exactPosition).AngleFlat();
				moteThrown.SetVelocity((targetPos - moteThrown.exactPosition).AngleFlat(), speed);
				moteThrown.MoveAngle = (targetPos - moteThrown.exactPosition).AngleFlat();
				// Air time is distance divided by speed plus 0.2. For example, a target 5 cells
				// away gives about 0.96.
				moteThrown.airTimeLeft = (moteThrown.exactPosition - targetPos).MagnitudeHorizontal() / (speed + 0.2f);
				GenSpawn.Spawn(moteThrown, thrower.Position, thrower.Map);
			}
		}

		protected override void WatchTickAction()
		{
			// The interval is 400 minus ten per Shooting level: level 10 gives 300 ticks and level
			// 0 gives 400.
			if (pawn.IsHashIntervalTick(throwDartInterval - Convert.ToInt32(pawn.skills.GetSkill(SkillDefOf.Shooting).Level) *
			                                   10))
			{
				ThrowDart(pawn, TargetA.Cell);
			}

			base.WatchTickAction();
		}
	}
}
