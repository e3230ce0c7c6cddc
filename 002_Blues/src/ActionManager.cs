/*
 * Per-map component that owns the running EffectRunner list: new effects queue through AddEffect,
 * join the list at the start of the next tick, and are then ticked every map tick until they
 * report IsDestroyed. It also works out a sun direction from the local time of day, at most once
 * every 300 ticks. ColorSkies registers a tinted-sky condition coloured from AmbientPalette.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;
using RimWorld;

namespace Blues
{
	public class ActionManager : MapComponent
	{
		private const int SkyUpdateCooldown = 300; // 5 seconds @ 60 ticks/sec
		private int lastSkyUpdateTick = -9999;

		internal Vector2 sundir;

		internal bool hasSunlight = false;

		public readonly Color[] AmbientPalette = new Color[7];

		internal List<EffectRunner> runningEffects = new List<EffectRunner>();
		/// <summary>
		/// AddEffect only appends here, so the list that RemoveAll walks is not changed while it is
		/// being walked.
		/// </summary>
		internal List<EffectRunner> effectsToAdd = new List<EffectRunner>();

		public ActionManager(Map map) : base(map) { }

		public void AddEffect(EffectRunner effect)
		{
			if (effect != null)
			{
				effectsToAdd.Add(effect);
			}
		}

		public override void MapComponentTick()
		{
			base.MapComponentTick();

			if (effectsToAdd.Count > 0)
			{
				runningEffects.AddRange(effectsToAdd);
				effectsToAdd.Clear();
			}

			// Each effect ticks first and is then dropped in the same pass if that tick left it
			// destroyed.
			runningEffects.RemoveAll(effect =>
			{
				effect.Tick();
				return effect.IsDestroyed;
			});
		}

		public void CheckSkylight()
		{
			int currentTick = Find.TickManager.TicksGame;
			// Starting lastSkyUpdateTick at -9999 lets the first call through; a call at tick 1000
			// after one at 800 returns early because 200 < 300.
			if (currentTick - lastSkyUpdateTick < SkyUpdateCooldown)
				return;

			BlastColor.CacheSkyLight(map);
			lastSkyUpdateTick = currentTick;

			float sunGlow = GenCelestial.CurCelestialSunGlow(map);
			hasSunlight = sunGlow > 0f;

			float dayPercent = GenLocalDate.DayPercent(map);

			float t;
			if (hasSunlight)
			{
				// Day: 6 AM (0.25) -> 6 PM (0.75)
				t = Mathf.Clamp01((dayPercent - 0.25f) / 0.5f);
			}
			else
			{
				// Night: 6 PM (0.75) -> 6 AM (0.25) with wrap-around
				float wrappedDay = (dayPercent + 0.5f) % 1f;
				// At dayPercent 0.9, wrappedDay is 0.4, so t = 0.3 and the angle is 54 degrees.
				t = Mathf.Clamp01((wrappedDay - 0.25f) / 0.5f);
			}

			float angle = t * 180f;
			float x = BlastTrig.Cos(angle);
			float y = BlastTrig.Sin(angle);

			sundir = new Vector2(x, y).normalized;
		}

		internal void ColorSkies()
		{
			GameConditionDef def = ForgeDefs.BluesTintedSky;
			GameCondition con = GameConditionMaker.MakeCondition(def, -1);
			GameCondition_TintedSky tinted = (GameCondition_TintedSky)con;

			tinted.tint = AmbientPalette[BlastRand.Range(1, 4)];
			tinted.strength = 0.8f;
			tinted.overlayFactor = 0.5f;
			tinted.Duration = BlastRand.Range(70, 100);

			map.gameConditionManager.RegisterCondition(con);
		}
	}
}
