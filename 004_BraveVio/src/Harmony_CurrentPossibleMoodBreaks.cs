/*
 * Restricts the mood breaks a pawn's MentalBreaker can offer so that a break is never more severe
 * than its worst single thought group justifies under the configured limits. The Harmony prefix on
 * the CurrentPossibleMoodBreaks getter gets the intensity the game's mood level asks for. It then
 * ranks every distinct mood thought group with DetermineHighestIntensity and passes the lower of
 * the two to GetBreaksForIntensity. The thresholds and the colonist filter are read from the
 * shared MentalManagementMod.Settings.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace BraveVio
{
    [HarmonyPatch(typeof(MentalBreaker))]
    [HarmonyPatch("CurrentPossibleMoodBreaks", MethodType.Getter)]
    public static class Harmony_CurrentPossibleMoodBreaks
    {
        /// <summary>
        /// Ranks the most negative thought group by comparing its combined mood offset with the
        /// limits. With limits -10, -15 and -20, groups at -12 and -17 give Major, one at -25 gives
        /// Extreme, and an empty list gives None.
        /// </summary>
        private static MentalBreakIntensity DetermineHighestIntensity(List<Thought> thoughts, ThoughtHandler thoughtHandler)
        {
            bool minorBreak = false;
            bool majorBreak = false;
            bool extremeBreak = false;
            foreach (var thought in thoughts)
            {
                float groupMoodOffset = thoughtHandler.MoodOffsetOfGroup(thought);
                // Checks run from the most severe limit down, so each group sets at most one flag,
                // and each limit is inclusive, so an offset of exactly -10 counts as Minor.
                if (groupMoodOffset <= MentalManagementMod.Settings.ExtremeLimit) extremeBreak = true;
                else if (groupMoodOffset <= MentalManagementMod.Settings.MajorLimit) majorBreak = true;
                else if (groupMoodOffset <= MentalManagementMod.Settings.MinorLimit) minorBreak = true;
                // Extreme is the top tier, so no later group can raise the result.
                if (extremeBreak) break;
            }

            if (extremeBreak) return MentalBreakIntensity.Extreme;
            if (majorBreak) return MentalBreakIntensity.Major;
            if (minorBreak) return MentalBreakIntensity.Minor;
            return MentalBreakIntensity.None;
        }

        [Reloadable]
        public static bool Prefix(MentalBreaker __instance, ref IEnumerable<MentalBreakDef> __result)
        {
            // Returning true lets the game's own getter run unchanged for non-colonists while this
            // filter is on.
            if (MentalManagementMod.Settings.ColonistsOnly && !__instance.pawn.IsColonist)
            {
                return true;
            }

            MentalBreakIntensity desiredIntensity = __instance.CurrentDesiredMoodBreakIntensity;
            if (desiredIntensity == MentalBreakIntensity.None)
            {
                __result = __instance.GetBreaksForIntensity(MentalBreakIntensity.None, __instance.ChooseAnomalyBreak);
                // Returning false skips the original getter, so only __result is used.
                return false;
            }

            ThoughtHandler thoughts = __instance.pawn.needs.mood.thoughts;
            List<Thought> thoughtGroups = new List<Thought>();
            thoughts.GetDistinctMoodThoughtGroups(thoughtGroups);
            // The branches below pick the lower of the desired and group intensities, using enum
            // order. Desired Extreme with a worst group of Minor yields Minor breaks, and desired
            // Minor with no group past a limit falls through to None.
            MentalBreakIntensity highestGroupIntensity = DetermineHighestIntensity(thoughtGroups, thoughts);
            if (desiredIntensity == MentalBreakIntensity.Minor && highestGroupIntensity >= MentalBreakIntensity.Minor)
            {
                __result = __instance.GetBreaksForIntensity(MentalBreakIntensity.Minor, __instance.ChooseAnomalyBreak);
                return false;
            }

            if (desiredIntensity == MentalBreakIntensity.Major)
            {
                if (highestGroupIntensity >= MentalBreakIntensity.Major)
                {
                    __result = __instance.GetBreaksForIntensity(MentalBreakIntensity.Major, __instance.ChooseAnomalyBreak);
                    return false;
                }

                if (highestGroupIntensity >= MentalBreakIntensity.Minor)
                {
                    __result = __instance.GetBreaksForIntensity(MentalBreakIntensity.Minor, __instance.ChooseAnomalyBreak);
                    return false;
                }
            }

            if (desiredIntensity == MentalBreakIntensity.Extreme)
            {
                if (highestGroupIntensity >= MentalBreakIntensity.Extreme)
                {
                    __result = __instance.GetBreaksForIntensity(MentalBreakIntensity.Extreme, __instance.ChooseAnomalyBreak);
                    return false;
                }

                if (highestGroupIntensity >= MentalBreakIntensity.Major)
                {
                    __result = __instance.GetBreaksForIntensity(MentalBreakIntensity.Major, __instance.ChooseAnomalyBreak);
                    return false;
                }

                if (highestGroupIntensity >= MentalBreakIntensity.Minor)
                {
                    __result = __instance.GetBreaksForIntensity(MentalBreakIntensity.Minor, __instance.ChooseAnomalyBreak);
                    return false;
                }
            }

            __result = __instance.GetBreaksForIntensity(MentalBreakIntensity.None, __instance.ChooseAnomalyBreak);
            return false;
        }
    }
}
