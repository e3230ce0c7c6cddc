/*
 * Picks a pair of sky colors for a map from its active game conditions and the current sun glow,
 * then blends them with a glow-based grey into a seven-entry ambient palette. GetSkyColors does
 * the choosing. CacheSkyLight calls it and writes the results into the AmbientPalette of the map's
 * ActionManager component. Eclipse wins over aurora, and aurora wins over the daytime bands, which
 * split into a morning and an afternoon path by day fraction.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace Blues;

/// <summary>
/// Stores custom colors for skies, changes with daytime.
/// </summary>
public static class BlastColor
{
    /// <summary>
    /// Glow threshold below which the afternoon dusk colors start fading into night.
    /// </summary>
    public const float Dawn = 0.20f;
    /// <summary>
    /// Glow 0 or less always gives night and glow 1 or more gives noon; only values in between
    /// reach the morning or afternoon bands. Example: morning with glow 0.5 falls in the 0.35 to
    /// 0.7 band, so t = (0.5 - 0.35) / 0.35 ≈ 0.43 of the way from dawn to rise colors.
    /// </summary>
    internal static (Color sky1, Color sky2) GetSkyColors(Map map, float sunGlow)
    {
        if (map.gameConditionManager.ConditionIsActive(GameConditionDefOf.Eclipse))
            return (ForgeDefs.ForgedSky_Night1.color, ForgeDefs.ForgedSky_Night2.color);

        // The second aurora color is chosen at random on each call, so repeated calls can
        // alternate between the two aurora variants.
        if (map.gameConditionManager.ConditionIsActive(GameConditionDefOf.Aurora))
            return (ForgeDefs.ForgedSky_Aurora1.color, BlastRand.Coin() ? ForgeDefs.ForgedSky_Aurora2.color : ForgeDefs.ForgedSky_Aurora3.color);
        
        // The first half of the day fraction counts as morning; this picks which band table below
        // is used.
        bool isAM = GenLocalDate.DayPercent(map) < 0.5f;

        // NIGHT
        if (sunGlow <= 0f)
            return (ForgeDefs.ForgedSky_Night1.color, ForgeDefs.ForgedSky_Night2.color);

        // NOON Peak
        if (sunGlow >= 1f)
            return (ForgeDefs.ForgedSky_Noon1.color, ForgeDefs.ForgedSky_Noon2.color);
        
        // DAWN Toward Noon
        if (isAM)
        {
            // Morning bands: 0 to 0.15 blends night into dawn, up to 0.35 holds dawn, up to 0.7
            // blends dawn into rise, up to 0.85 holds rise, and the rest blends rise into noon.
            if (sunGlow < 0.15f)
            {
                float t = Mathf.InverseLerp(0f, 0.15f, sunGlow);
                return (Color.Lerp(ForgeDefs.ForgedSky_Night1.color, ForgeDefs.ForgedSky_Dawn1.color, t), Color.Lerp(ForgeDefs.ForgedSky_Night2.color, ForgeDefs.ForgedSky_Dawn2.color, t));
            }
            if (sunGlow < 0.35f)
                return (ForgeDefs.ForgedSky_Dawn1.color, ForgeDefs.ForgedSky_Dawn2.color);
            if (sunGlow < 0.7f)
            {
                var t = Mathf.InverseLerp(0.35f, 0.7f, sunGlow);
                return (Color.Lerp(ForgeDefs.ForgedSky_Dawn1.color, ForgeDefs.ForgedSky_Rise1.color, t), Color.Lerp(ForgeDefs.ForgedSky_Dawn2.color, ForgeDefs.ForgedSky_Rise2.color, t));
            }
            if (sunGlow < 0.85f)
                return (ForgeDefs.ForgedSky_Rise1.color, ForgeDefs.ForgedSky_Rise2.color);
            var u = Mathf.InverseLerp(0.85f, 1f, sunGlow);
            return (Color.Lerp(ForgeDefs.ForgedSky_Rise1.color, ForgeDefs.ForgedSky_Noon1.color, u), Color.Lerp(ForgeDefs.ForgedSky_Rise2.color, ForgeDefs.ForgedSky_Noon2.color, u));

        }
        else // PM
        {
            if (sunGlow > 0.9f)
            {
                // The bounds are reversed so t grows as glow falls: glow 0.95 gives t = 0.5,
                // halfway from noon to the afternoon colors.
                float t = Mathf.InverseLerp(1f, 0.9f, sunGlow);
                return (Color.Lerp(ForgeDefs.ForgedSky_Noon1.color, ForgeDefs.ForgedSky_PM1.color, t), Color.Lerp(ForgeDefs.ForgedSky_Noon2.color, ForgeDefs.ForgedSky_PM2.color, t));
            }

            if (sunGlow > 0.75f)
                return (ForgeDefs.ForgedSky_PM1.color, ForgeDefs.ForgedSky_PM2.color);

            if (sunGlow > 0.5f)
            {
                float t = Mathf.InverseLerp(0.75f, 0.5f, sunGlow);
                return (Color.Lerp(ForgeDefs.ForgedSky_PM1.color, ForgeDefs.ForgedSky_Dusk1.color, t), Color.Lerp(ForgeDefs.ForgedSky_PM2.color, ForgeDefs.ForgedSky_Dusk2.color, t));
            }

            if (sunGlow > Dawn)
                return (ForgeDefs.ForgedSky_Dusk1.color, ForgeDefs.ForgedSky_Dusk2.color);
            else
            {
                // Glow exactly 0 returned night earlier, so t stays below 1 here; glow 0.1 gives t
                // = 0.5, halfway from dusk to night.
                float t = Mathf.InverseLerp(Dawn, 0f, sunGlow);
                return (Color.Lerp(ForgeDefs.ForgedSky_Dusk1.color, ForgeDefs.ForgedSky_Night1.color, t), Color.Lerp(ForgeDefs.ForgedSky_Dusk2.color, ForgeDefs.ForgedSky_Night2.color, t));
            }
        }
    }

    /// <summary>
    /// Needs an ActionManager component on the map whose AmbientPalette holds at least seven
    /// entries.
    /// </summary>
    internal static void CacheSkyLight(Map map)
    {
        float sunGlow = GenCelestial.CurCelestialSunGlow(map);
        var (sky1, sky2) = GetSkyColors(map, sunGlow);
        var actionManager = map.GetComponent<ActionManager>();
        
        // Grey level is glow plus 0.5, clamped: glow 0 gives mid grey 0.5, and glow 0.5 or more
        // gives full white, with alpha kept at 1.
        var envGlow = Multiply(Color.white, Mathf.Clamp01(sunGlow + 0.5f));
        actionManager.AmbientPalette[0] = envGlow;
        // Entries 1 to 4 are fixed mixes; weight 0.35 keeps most of the sky color, while 0.75
        // leans toward the grey.
        actionManager.AmbientPalette[1] = Color.Lerp(sky1, envGlow, 0.35f);
        actionManager.AmbientPalette[2] = Color.Lerp(sky2, envGlow, 0.35f);
        actionManager.AmbientPalette[3] = Color.Lerp(sky1, envGlow, 0.75f);
        actionManager.AmbientPalette[4] = Color.Lerp(sky2, envGlow, 0.75f);
        // The last two entries get a fresh random weight on every call, so they change each time
        // the palette is cached.
        actionManager.AmbientPalette[5] = Color.Lerp(sky1, envGlow, BlastRand.Unit());
        actionManager.AmbientPalette[6] = Color.Lerp(sky2, envGlow, BlastRand.Unit());
    }

    public static Color Multiply(this Color c, float multiplier)
        => new Color(c.r * multiplier, c.g * multiplier, c.b * multiplier, c.a);

    /// <summary>
    /// Unlike the scalar overload, alpha comes from the second color rather than from c.
    /// </summary>
    public static Color Multiply(this Color c, Color other)
        => new Color(c.r * other.r, c.g * other.g, c.b * other.b, other.a);
}
