/*
 * Loads the mod's saved settings into a static field, applies every Harmony patch in this
 * assembly, and converts a duration in days into whole game ticks.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace FasterBiosculpterPod
{
    public class FasterBiosculpterPod_Mod : Mod
    {
        public static FasterBiosculpterPod_Settings settings;

        public FasterBiosculpterPod_Mod(ModContentPack content) : base(content)
        {
            settings = GetSettings<FasterBiosculpterPod_Settings>();
            new Harmony("FasterBiosculpterPod").PatchAll();
        }

        public static int ConvertDaysToTicks(float days)
        {
            // Rounds to the nearest tick: at the game's 60000 ticks a day, 1.5 days gives 90000.
            return Mathf.RoundToInt(days * GenDate.TicksPerDay);
        }
    }

    public class FasterBiosculpterPod_Settings : ModSettings
    {
        public float BiotuningDurationDays = 1f;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref BiotuningDurationDays, "BiotuningDurationDays", 1f);
        }
    }
}
