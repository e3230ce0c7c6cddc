/*
 * Gathers the def references, a def-hookup interface and a two-colour struct that the rest of the
 * Blues code shares.
 */
using Verse;
using UnityEngine;
using RimWorld;

namespace Blues
{
    /// <summary>
    /// RimWorld's DefOf binding fills each static field after defs load, using the def whose
    /// defName equals the field name, so renaming a field changes which def it looks up; until
    /// binding runs, the fields are null.
    /// </summary>
    [DefOf]
    public static class ForgeDefs
    {
        public static ThingDef BluesHumidifier;
        public static GameConditionDef BluesTintedSky;
        public static DesignationCategoryDef Misc;

        public static ColorDef ForgedSky_Cloud1;
        public static ColorDef ForgedSky_Cloud2;
        public static ColorDef ForgedSky_Dawn1;
        public static ColorDef ForgedSky_Dawn2;
        public static ColorDef ForgedSky_Rise1;
        public static ColorDef ForgedSky_Rise2;
        public static ColorDef ForgedSky_Noon1;
        public static ColorDef ForgedSky_Noon2;
        public static ColorDef ForgedSky_PM1;
        public static ColorDef ForgedSky_PM2;
        public static ColorDef ForgedSky_Dusk1;
        public static ColorDef ForgedSky_Dusk2;
        public static ColorDef ForgedSky_Night1;
        public static ColorDef ForgedSky_Night2;
        public static ColorDef ForgedSky_Aurora1;
        public static ColorDef ForgedSky_Aurora2;
        public static ColorDef ForgedSky_Aurora3;

        public static SingleTakeDef FireSprinkles;
        public static SingleTakeDef Flamme;
        public static SingleTakeDef FlammeWild;
        public static SingleTakeDef DarkFlamme;
        public static ThingDef Fire;
    }

    /// <summary>
    /// Implementers expose a def name through LinkedDefName and take a replacement SingleTakeDef
    /// through UpdateEffectDef.
    /// </summary>
    public interface IEffectDefLink
    {
        string LinkedDefName { get; }
        void UpdateEffectDef(SingleTakeDef newDef);
    }

    public struct SkyPalette
    {
        public Color first;
        public Color second;
    }
}
