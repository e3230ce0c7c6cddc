/*
 * Postfix on Explosion that spawns a random SingleTakeDef cached for the explosion's damage type,
 * when patching is enabled and the explosion is near the view. Spawns are throttled by a minimum
 * tick gap and by a heat value that rises with each spawn and decays over time. Above a threshold,
 * heat skips effects with rising chance. All state is static, so the throttle is shared across
 * maps.
 */
using RimWorld;
using Verse;
using UnityEngine;

namespace Blues
{
	public static class Patch_Explosion_AddCustomVFX
	{
		private static int lastEffectTick = -1;

		// effect-spawn bucket to advance fading between spawns
		private static int lastBucketTick = 0;

		private static float MAX_HEAT_THRESHOLD => BlastSet.MaxInEveryTenSecs;

		private static float currentVisualHeat = 0f;

		/// <summary>
		/// Set once when the type initialises, so later changes to MaxInEveryTenSecs do not alter
		/// the decay rate.
		/// </summary>
		private static float DECAY_PER_TICK = MAX_HEAT_THRESHOLD / 300f;

		public static void Postfix(Explosion __instance)
		{
			if (!BlastSet.doPatch) return;

			if (BlastSet.camCull)
			{
				var view = Find.CameraDriver.CurrentViewRect;

				// Explosions up to two cells outside the visible rect still count as in view.
				view = view.ExpandedBy(2);
				if (!view.Contains(__instance.Position))
					return;
			}

			int currentTick = Find.TickManager.TicksGame;

			if (currentTick < lastEffectTick + BlastSet.oneAtEvery)
				return;

			// ---- Advance heat by elapsed ticks since last effect event ----
			// (a full threshold of heat decays over 300 ticks)
			int dt = Mathf.Max(0, currentTick - lastBucketTick);
			lastBucketTick = currentTick;

			// A threshold of 30 decays 0.1 heat per tick, so heat 20 falls to 10 after 100 ticks.
			currentVisualHeat = Mathf.Max(0f, currentVisualHeat - (dt * DECAY_PER_TICK));

			// ---- Throttle if above threshold ----
			if (currentVisualHeat > MAX_HEAT_THRESHOLD)
			{
				// Skip chance rises from 0 at the threshold to 1 at twice the threshold; heat 45
				// with a threshold of 30 skips half the time.
				float t = Mathf.InverseLerp(MAX_HEAT_THRESHOLD, MAX_HEAT_THRESHOLD * 2f, currentVisualHeat);
				if (Rand.Value < t)
				{
					return;
				}
			}

			if (BlastSet.overwrite)
				__instance.doVisualEffects = false;

			if (BlastCache.explosions.TryGetValue(__instance.damType, out var takes))
			{
				var take = takes.RandomElement();

				float effectRadius = 0f;
				var type = __instance.damType;

				if (type == DamageDefOf.Flame || type == DamageDefOf.Bomb || type == DamageDefOf.Stun || type == DamageDefOf.EMP)
					effectRadius = __instance.radius / 4.5f;
				lastEffectTick = currentTick;
				// Each spawn costs at least 1 heat, and the total is capped at twice the
				// threshold.
				float heatCost = Mathf.Max(1f, effectRadius);
				currentVisualHeat = Mathf.Min(currentVisualHeat + heatCost, MAX_HEAT_THRESHOLD * 2f); // optional hard cap

				EffectRunner.Create(__instance, take, effectRadius);
			}
		}
	}
}
