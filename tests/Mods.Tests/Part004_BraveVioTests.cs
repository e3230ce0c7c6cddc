/*
 * BraveVio caps mood break intensity by the worst single thought group instead of by the summed
 * mood, and these tests check that cap. PawnWithGroups builds a colonist with one memory per mood
 * offset, and each memory uses a newly created ThoughtDef. Breaks reduces the currently possible
 * mood breaks to their distinct intensities. The settings object is static and shared, so tests
 * that change it restore it in finally blocks. The window test drives the settings dialog through
 * recorded GUI controls and then reads the saved file back.
 */
using System.Collections.Generic;
using System.Linq;
using BraveVio;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part004_BraveVioTests
    {
        private readonly HostFixture host;
        public Part004_BraveVioTests(HostFixture host) { this.host = host; }

        /// <summary>A pawn with one memory per given mood offset, each of its own thought def (its own group).</summary>
        private static Pawn PawnWithGroups(params float[] offsets)
        {
            Pawn pawn = PawnMaker.Colonist("Tess");
            foreach (float offset in offsets)
            {
                // Each call creates a fresh ThoughtDef with a single stage whose baseMoodEffect is
                // the given offset.
                ThoughtDef def = new ThoughtDef { defName = "Test" + offset, stages = new List<ThoughtStage> { new ThoughtStage { baseMoodEffect = offset } } };
                pawn.needs.mood.thoughts.memories.TryGainMemory(def);
            }
            return pawn;
        }

        private static MentalBreakIntensity[] Breaks(Pawn pawn) =>
            pawn.mindState.mentalBreaker.CurrentPossibleMoodBreaks.Select(d => d.intensity).Distinct().ToArray();

        [Fact]
        public void J1_MoodBreaksCappedByWorstSingleThoughtGroup()
        {
            Assert.NotNull(host.ModOf<MentalManagementMod>());
            // Four groups of -12 sum to -48: the mood asks for an extreme break, but no single group passes -15.
            Pawn pawn = PawnWithGroups(-12, -12.5f, -13, -11);
            Assert.Equal(MentalBreakIntensity.Extreme, pawn.mindState.mentalBreaker.CurrentDesiredMoodBreakIntensity);
            Assert.Equal(new[] { MentalBreakIntensity.Minor }, Breaks(pawn));
        }

        [Fact]
        public void GroupsOverLimitsLowerExtremeToMajor_AndNoneWhenNoGroupQualifies()
        {
            // Three groups at -16 to -17 lower a desired Extreme break to Major, while two groups
            // of -25 keep Extreme.
            Assert.Equal(new[] { MentalBreakIntensity.Major }, Breaks(PawnWithGroups(-16, -16, -17)));
            Assert.Equal(new[] { MentalBreakIntensity.Extreme }, Breaks(PawnWithGroups(-25, -25)));
            // Desired Major (mood 0.1) but every group above the minor limit: no break at all.
            Assert.Empty(Breaks(PawnWithGroups(-8, -8, -8, -8, -8)));
            // A single -5 group allows no break at all.
            Assert.Empty(Breaks(PawnWithGroups(-5)));
        }

        [Fact]
        public void ColonistsOnlyLeavesOtherPawnsUncapped()
        {
            Pawn pawn = PawnWithGroups(-12, -12.5f, -13, -11);
            // With no faction the pawn is no longer a colonist, so the ColonistsOnly setting
            // exempts it from the cap.
            pawn.SetFaction(null);
            MentalManagementMod.Settings.ColonistsOnly = true;
            // The same groups that capped a colonist at Minor leave this pawn at Extreme.
            try { Assert.Equal(new[] { MentalBreakIntensity.Extreme }, Breaks(pawn)); }
            finally { MentalManagementMod.Settings.ColonistsOnly = false; }
        }

        [Fact]
        public void J2_SettingsWindowSetsLimitsAndSavesThem()
        {
            MentalManagementMod mod = host.ModOf<MentalManagementMod>();
            Settings settings = MentalManagementMod.Settings;
            int minor = settings.MinorLimit;
            try
            {
                Dialog_ModSettings dialog = HostFixture.Draw(new Dialog_ModSettings(mod));
                Assert.NotNull(GUIRecord.Find("BraveVio"));
                Assert.Equal(3, GUIRecord.Frame.Count(d => d.kind == "Slider"));
                Assert.NotNull(GUIRecord.Find("-10"));
                Rect slider = GUIRecord.Frame.First(d => d.kind == "Slider").rect;
                // The click lands at the horizontal midpoint of the first slider and is applied
                // when the window is drawn again on the next line; here that sets MinorLimit to
                // -50.
                GUIRecord.ClickAt(new Vector2(slider.x + slider.width * 0.5f, slider.center.y));
                dialog.WindowOnGUI();
                Assert.Equal(-50, settings.MinorLimit);
                HostFixture.Click(dialog, "Colonists only");
                Assert.True(settings.ColonistsOnly);
                HostFixture.Click(dialog, "CloseButton");
                // The settings are read back from the file that was written on close, keyed by the
                // folder name and the mod class name.
                Settings loaded = LoadedModManager.ReadModSettings<Settings>("004_BraveVio", nameof(MentalManagementMod));
                Assert.Equal(-50, loaded.MinorLimit);
                Assert.True(loaded.ColonistsOnly);
            }
            finally { settings.MinorLimit = minor; settings.ColonistsOnly = false; settings.Write(); }
        }
    }
}
