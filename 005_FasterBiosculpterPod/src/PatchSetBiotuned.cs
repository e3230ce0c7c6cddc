/*
 * Replaces the biosculpter pod's biotuning setter with a Harmony prefix that sets the countdown
 * from the mod's biotuning-duration setting. It reads and writes the pod's private fields through
 * reflection and keeps the static pawn-to-pods cache matching the new tuning before storing the
 * new pawn.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using Verse;

namespace FasterBiosculpterPod
{
    [HarmonyPatch(typeof(CompBiosculpterPod))]
    [HarmonyPatch("SetBiotuned")]
    internal class PatchSetBiotuned
    {
        /// <summary>
        /// Returning false skips the game's own SetBiotuned, so this prefix does all of its work.
        /// </summary>
        private static bool Prefix(CompBiosculpterPod __instance, Pawn newBiotunedTo)
        {
            FieldInfo biotunedToField = __instance.GetType().GetField("biotunedTo", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo autoAgeReversalField = __instance.GetType().GetField("autoAgeReversal", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo cachedBiotunedPodsField = __instance.GetType().GetField("cachedBiotunedPods", BindingFlags.Static | BindingFlags.NonPublic);
            FieldInfo biotunedCountdownTicksField = __instance.GetType().GetField("biotunedCountdownTicks", BindingFlags.Instance | BindingFlags.NonPublic);
            if (newBiotunedTo != biotunedToField.GetValue(__instance))
            {
                autoAgeReversalField.SetValue(__instance, false);
            }
            // Uses the old pawn, so it must run before the assignment at the end; the old pawn's
            // list stays in the cache even when emptied.
            if (biotunedToField.GetValue(__instance) != null && ((Dictionary<Pawn, List<CompBiosculpterPod>>)cachedBiotunedPodsField.GetValue(null)).ContainsKey((Pawn)biotunedToField.GetValue(__instance)))
            {
                ((Dictionary<Pawn, List<CompBiosculpterPod>>)cachedBiotunedPodsField.GetValue(null))[(Pawn)biotunedToField.GetValue(__instance)].Remove(__instance);
            }
            if (newBiotunedTo != null && !((Dictionary<Pawn, List<CompBiosculpterPod>>)cachedBiotunedPodsField.GetValue(null)).ContainsKey(newBiotunedTo))
            {
                ((Dictionary<Pawn, List<CompBiosculpterPod>>)cachedBiotunedPodsField.GetValue(null))[newBiotunedTo] = new List<CompBiosculpterPod>();
            }
            // The Contains check keeps the pod from being listed twice when it is retuned to the
            // same pawn.
            if (newBiotunedTo != null && !((Dictionary<Pawn, List<CompBiosculpterPod>>)cachedBiotunedPodsField.GetValue(null))[newBiotunedTo].Contains(__instance))
            {
                ((Dictionary<Pawn, List<CompBiosculpterPod>>)cachedBiotunedPodsField.GetValue(null))[newBiotunedTo].Add(__instance);
            }
            // Compared against the still-unchanged old value, so retuning to the same pawn or
            // clearing to null leaves the countdown as it was.
            if (newBiotunedTo != null && newBiotunedTo != biotunedToField.GetValue(__instance))
            {
                 biotunedCountdownTicksField.SetValue(__instance, FasterBiosculpterPod_Mod.ConvertDaysToTicks(FasterBiosculpterPod_Mod.settings.BiotuningDurationDays));
            }
            biotunedToField.SetValue(__instance, newBiotunedTo);
            return false;
        }
    }
}
