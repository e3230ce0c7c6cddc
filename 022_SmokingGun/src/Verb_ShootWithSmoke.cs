/*
 * Adds smoke to a normal shot. Only after the base shot succeeds, it throws two smoke motes at the
 * caster's held position, each sized by the projectile's damage.
 */
using RimWorld;
using Verse;
using UnityEngine;

namespace SmokingGun
{
	public class Verb_ShootWithSmoke : Verb_Shoot
	{
		private const float SOLRARO_DECIDED_ON_MAGIC_NUMBER = 32f;
		protected override bool TryCastShot()
		{
			if (base.TryCastShot())
			{
				Vector3 shotLoc = caster.PositionHeld.ToVector3();
				Map map = caster.MapHeld;
				int? projectedAmount = VerbUtility.GetProjectile(this)?.projectile?.GetDamageAmount(caster);
				float? projectedAmountBecauseCSharpIsAFuckingBabyAndIShouldBeAbleToDoMathInCode = projectedAmount / SOLRARO_DECIDED_ON_MAGIC_NUMBER;
				// A damage of 16 gives size 0.5, and a damage of 40 clamps to 1. If there is no
				// projectile or no damage amount, the value stays null and the size falls back to
				// 1.
				float unitSizeAkaTooLazyToCheck = Mathf.Clamp01(projectedAmountBecauseCSharpIsAFuckingBabyAndIShouldBeAbleToDoMathInCode ?? 1f);

                MoteMaker2.ThrowFlintLockSmoke(shotLoc, map, unitSizeAkaTooLazyToCheck);
				MoteMaker2.ThrowFlintLockSmoke(shotLoc, map, unitSizeAkaTooLazyToCheck);
				return true;
			}
			return false;
		}
	}
}
