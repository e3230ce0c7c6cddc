using UnityEngine;
using Verse;

namespace Blues
{
	/// <summary>
	/// Bends fleck motion around a center; this behavior leaves rotation alone.
	/// </summary>
	public class DoOrbit : EffectBehavior
	{
		// Center of orbit — caller can override.
		public bool orbitCenter = true;

		// Allowed cursor distance
		public FloatRange radiusBand = new FloatRange(0.25f, 5f);

		// Orbit speed (deg/sec). If 0, derive from Strength.
		public float orbitDegPerSec = 0f;

		/// <summary>
		/// Used only when orbitDegPerSec is zero: strength 3 gives 90 degrees per second.
		/// </summary>
		public float strength = 3f;

		// +CW / -CCW (ignored if DoRandom = true)
		public bool clockwise = true;

		// Randomly picks between clockwise and anti-clockwise
		public bool doRandom = false;

		// 0=pad-fixed, 1=equal weight, >1=bias outward.
		public float radiusBias = 1f;

		// Radius drift speed around pad
		public float radiusDrift = 0f;

		public float driftSpeed = 0.4f;

		// Radial drift frequency + smoothness (higher = smoother).
		public float radialRate = 4f;

		private const float STRENGTH_TO_DEG_PER_SEC = 30f;
		private const float MIN_RADIUS = 0.15f;

		public override bool ModifiesRot => false;

		public void Resolve()
		{
			BlastUtils.RangeClamp(ref radiusBand);
			// The band is kept at least MIN_RADIUS from the center and never inverted.
			if (radiusBand.min < MIN_RADIUS) radiusBand.min = MIN_RADIUS;
			if (radiusBand.max < radiusBand.min) radiusBand.max = radiusBand.min;

			radiusDrift = Mathf.Clamp01(radiusDrift);

			if (driftSpeed < 0f) driftSpeed = 0f;
			if (radialRate < 0.01f) radialRate = 0.01f;

			if (radiusBias < 0f) radiusBias = 0f;
		}

		// Angular bend (deg/sec) around the cursor.
		// Sign encodes CW (negative) vs CCW (positive), magnitude from orbitDegPerSec or Strength.
		// Second component is unused.
		public (float bendDegPerSec, float unused) GetBent(int tick)
		{
			// tick here is ageTicks
			if (tick < startTick || (stopTick != 0 && tick > stopTick))
				return (0f, 0f);
			// Any orbitDegPerSec above 0.0001 in magnitude wins over strength; its sign is dropped
			// and set from direction below.
			float mag = Mathf.Abs(orbitDegPerSec) > 0.0001f ? Mathf.Abs(orbitDegPerSec) : Mathf.Abs(strength) * STRENGTH_TO_DEG_PER_SEC;
			// With doRandom the direction is drawn on every call, not once per fleck.
			int sign = doRandom ? (BlastRand.Unit() < 0.5f ? -1 : 1) : (clockwise ? -1 : 1);
			return (sign * mag, 0f);
		}
	}
}
