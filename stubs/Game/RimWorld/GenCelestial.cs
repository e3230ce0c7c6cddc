// Stand-in for the host game's day clock (GenLocalDate, GenCelestial): the fraction of the day, and sun glow 0 at night rising to 1 at noon.
using UnityEngine;
using Verse;

namespace RimWorld
{
    public static partial class GenLocalDate
    {
        public static float DayPercent(Map map) => (Find.TickManager.TicksAbs % GenDate.TicksPerDay) / (float)GenDate.TicksPerDay;
    }

    public static partial class GenCelestial
    {
        public static float CurCelestialSunGlow(Map map) => Mathf.Clamp01(Mathf.Sin((GenLocalDate.DayPercent(map) - 0.25f) * 2f * Mathf.PI));
    }
}
