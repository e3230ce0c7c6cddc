/*
 * Game condition that takes the sky the current weather would show and tints it toward a stored
 * color. It also halves the sky's glow. The condition's pull on the sky fades out smoothly over
 * its duration unless it is permanent. Tint, strength and overlay factor are saved with the
 * condition.
 */
using RimWorld;
using Verse;
using UnityEngine;

namespace Blues;

/// <summary>
/// Syncs Lovelight's crazy sky effects to actual lighting.
/// </summary>
public class GameCondition_TintedSky : GameCondition
{
	public Color tint = new Color(1f, 0.7f, 0.3f);
	public float strength = 0.60f;
	public float overlayFactor = 0.50f;

	/// <summary>
	/// With no transition ticks, all fading comes from SkyTargetLerpFactor.
	/// </summary>
	public override int TransitionTicks => 0;

	public override float SkyTargetLerpFactor(Map map)
	{
		if (Permanent) return 1f;
		float t = Mathf.Clamp01((float)TicksPassed / Duration);
		// Inverted smoothstep of elapsed time: a quarter through gives 0.84375, halfway gives 0.5,
		// and the end gives 0.
		return 1f - t * t * (3f - 2f * t);
	}

	public override void ExposeData()
	{
		base.ExposeData();
		Scribe_Values.Look(ref tint,          "tint",          new Color(1f, 0.7f, 0.3f));
		Scribe_Values.Look(ref strength,      "strength",      0.60f);
		Scribe_Values.Look(ref overlayFactor, "overlayFactor", 0.50f);
	}

	/// <summary>
	/// Level 1: Darken the base sky colors before stacking our tint on top.
	/// Lower = stronger pre-darkening.
	/// </summary>
	static readonly float GlowWeight = 0.5f;

	public override SkyTarget? SkyTarget(Map map)
	{
		// Blends the previous and current weather sky targets by the weather transition factor,
		// giving the untinted starting point.
		SkyTarget skyTarget = Verse.SkyTarget.Lerp(map.weatherManager.lastWeather.Worker.CurSkyTarget(map), map.weatherManager.curWeather.Worker.CurSkyTarget(map), map.weatherManager.TransitionLerpFactor);
		SkyColorSet colors = skyTarget.colors;

		float s = Mathf.Clamp01(strength);
		// The shadow is first pulled toward the sky color by the same strength before tinting.
		Color outgoingShadow = Color.Lerp(colors.shadow, colors.sky, s);
		SkyColorSet tinted = new SkyColorSet(
			DarkenToward(colors.sky,     tint, s),
			DarkenToward(outgoingShadow, tint, s),
			DarkenToward(colors.overlay, tint, s * overlayFactor),
			colors.saturation  // <- threads through what was there before tint
		);
		// GlowWeight 0.5 halves the weather's glow.
		float glow = skyTarget.glow * GlowWeight;
		return new SkyTarget(glow, tinted, skyTarget.lightsourceShineSize, skyTarget.lightsourceShineIntensity);
	}

	/// <summary>
	/// Per channel, the darkened input is lerped toward the tint and then capped at the input, so
	/// no channel ever brightens. Example: r 0.8, tint r 1, strength 0.6 gives lerp(0.6, 1, 0.6) =
	/// 0.84, capped to 0.8. Alpha is always 1.
	/// </summary>
	internal static Color DarkenToward(Color a, Color toward, float strength, float darkenMul = 0.75f)
	{
		float outR = Mathf.Lerp(a.r * darkenMul, toward.r, strength);
		float outG = Mathf.Lerp(a.g * darkenMul, toward.g, strength);
		float outB = Mathf.Lerp(a.b * darkenMul, toward.b, strength);
		return new Color(
			Mathf.Min(a.r, outR),
			Mathf.Min(a.g, outG),
			Mathf.Min(a.b, outB),
			1f
		);
	}
}
