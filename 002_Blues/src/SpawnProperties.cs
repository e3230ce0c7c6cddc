/*
 * Spawn settings whose Resolve precomputes the half-arc, half-size radii, half offsets and flags
 * for whether any offset or radius is set.
 */
using UnityEngine;
using Verse;

namespace Blues
{
	public class SpawnProperties
	{
		public float spawnPerTick = 1f;
		public SimpleCurve spawnCurve;

		public float direction = 0f;
		public float fireArc = 0f;
		public bool outward = true;

		public Vector2 offset = Vector2.zero;

		public Vector2 radius = Vector2.zero;
		public IntRange burstTickInterval;

		[Unsaved(false)] internal float halfArc;
		[Unsaved(false)] internal float xr;
		[Unsaved(false)] internal float zr;
		[Unsaved(false)] internal float lx;
		[Unsaved(false)] internal float lz;
		[Unsaved(false)] internal bool hasOffset;
		[Unsaved(false)] internal bool hasRange;

		public void Resolve()
		{
			halfArc = fireArc * .5f;

			// Abs makes negative sizes act like positive ones; a radius of (-2, 3) gives xr 1 and
			// zr 1.5.
			xr = Mathf.Abs(radius.x) * .5f;
			zr = Mathf.Abs(radius.y) * .5f;

			lx = offset.x * .5f;
			lz = offset.y * .5f;
			hasOffset = offset.x != 0f || offset.y != 0f;
			hasRange = xr > 0f || zr > 0f;

			BlastUtils.RangeClamp(ref burstTickInterval);
		}
	}
}
