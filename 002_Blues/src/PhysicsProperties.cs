/*
 * Motion settings for one fleck instruction: projectile, collision, speed and range bands, burn
 * and recoil.
 */
using UnityEngine;
using Verse;

namespace Blues
{
	public class PhysicsProperties
	{
		public ThingDef projectile;
		public int collision = 0;

		public FloatRange speed;
		public FloatRange range;

		public float burnRate = 0f;
		public float recoilChance = 0f;

		public bool matchProjectile = false;

		public FloatRange rotation = new FloatRange(-60f, 60f);

		public void Resolve()
		{
			BlastUtils.RangeClamp(ref speed);
			BlastUtils.RangeClamp(ref range);
			burnRate = Mathf.Clamp(burnRate, 0f, 100f);
			recoilChance = Mathf.Clamp(recoilChance, 0f, 1f);

			// Reorders the rotation bounds, so 30 to -10 becomes -10 to 30.
			float min = Mathf.Min(rotation.min, rotation.max);
			float max = Mathf.Max(rotation.min, rotation.max);

			rotation.min = min;
			rotation.max = max;
		}
	}
}
