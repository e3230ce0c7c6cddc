/*
 * Checks how the clean command bar handles psycast commands from the abilities framework when
 * several colonists are selected. Psycasts builds one shared def with an entropy gain of 12 and a
 * psyfocus cost of 0.1, and gives Alice and Bob an ability and a command each. Each test selects
 * pawns and draws or clicks the grid through helpers imported statically from the Part010 tests.
 * It clears the selection in finally, so later tests in the shared host start with nothing
 * selected.
 */
using System.Collections.Generic;
using System.Linq;
using Brarevel.CleanCommandBar;
using RimWorld;
using VanillaPsycastsExpanded;
using UnityEngine;
using Verse;
using Xunit;
using Ability = VEF.Abilities.Ability;
using AbilityDef = VEF.Abilities.AbilityDef;
using static Mods.Tests.Part010_BrarevelCleanCommandBarTests;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part011_BrarevelCleanCommandBarVPETests
    {
        private readonly HostFixture host;
        public Part011_BrarevelCleanCommandBarVPETests(HostFixture host) { this.host = host; }

        private Pawn Alice => host.Colonist("Alice");
        private Pawn Bob => host.Colonist("Bob");

        /// <summary>
        /// Both abilities share one def, so their commands group together. The extension values
        /// feed the menu text: 12 becomes the neural heat figure and 0.1 the 10% psyfocus figure.
        /// </summary>
        private (Ability a, Ability b, Command_Ability_Psycast ca, Command_Ability_Psycast cb) Psycasts()
        {
            AbilityDef def = new AbilityDef
            {
                defName = "TestWordOfCalm", label = "word of calm",
                modExtensions = new List<DefModExtension> { new AbilityExtension_Psycast { entropyGain = 12f, psyfocusCost = 0.1f } }
            };
            Ability a = new Ability(Alice, def), b = new Ability(Bob, def);
            return (a, b, new Command_Ability_Psycast(Alice, a), new Command_Ability_Psycast(Bob, b));
        }

        [Fact]
        public void J1_GridPreparesGroupStateForFrameworkAbilities()
        {
            Assert.Contains("CleanCommandBar_Initializer", HostLoader.ReportFor("011").startupClasses);
            Assert.False(Log.Has("Warning", "[CleanCommandBar/VPE]"));
            var (a, b, ca, cb) = Psycasts();
            // Setting the cooldown 600 ticks past now puts both pawns on cooldown. The reason text
            // shows this as 10s, and the count line reads 0 of 2 castable.
            a.cooldown = b.cooldown = Find.TickManager.TicksGame + 600;
            Select(Alice, Bob);
            try
            {
                DrawGrid(ca, cb);
                // The two commands are drawn as a single button.
                Assert.Single(GUIRecord.Frame, d => d.kind == "Button");
                Assert.True(ca.disabled);
                Assert.Equal("AbilityOnCooldown(10s)", cb.disabledReason);
                Assert.Contains(GUIRecord.Frame, d => d.text == "CleanCommandBar.CastableCount:\n0 / 2");
            }
            finally { Select(); }
        }

        [Fact]
        public void J2_FrameworkAbilityButtonsDoNotClickThrough()
        {
            var (_, _, ca, _) = Psycasts();
            Assert.False(ca.alsoClickIfOtherInGroupClicked);
        }

        [Fact]
        public void J3_PsycastButtonShowsCountOnlyInMultiSelection()
        {
            var (_, b, ca, cb) = Psycasts();
            // Only Bob is on cooldown, so with both pawns selected one of two can cast and Alice's
            // command stays enabled.
            b.cooldown = Find.TickManager.TicksGame + 600;
            Select(Alice);
            try
            {
                DrawGrid(ca);
                // With one pawn selected, the button shows the 10% psyfocus cost instead of a
                // count.
                Assert.Contains(GUIRecord.Frame, d => d.text == "10%");
                Select(Alice, Bob);
                DrawGrid(ca, cb);
                Assert.Contains(GUIRecord.Frame, d => d.text == "CleanCommandBar.CastableCount:\n1 / 2");
                Assert.False(ca.disabled);
            }
            finally { Select(); }
        }

        [Fact]
        public void J4_CasterMenuRunsThePickedAbilityAndPreviewsItsVerb()
        {
            var (a, b, ca, cb) = Psycasts();
            b.cooldown = Find.TickManager.TicksGame + 600;
            Select(Alice, Bob);
            try
            {
                SoundDef.Played.Clear();
                FloatMenu menu = ClickGrid(ca, cb);
                // There is one option per caster. Bob's option carries his cooldown reason and has
                // no action, so it cannot be picked.
                Assert.Equal(new[] { "Alice - NeuralHeatLetter: 12 / PsyfocusLetter: 10%", "Bob - AbilityOnCooldown(10s)" }, menu.options.Select(o => o.Label));
                Assert.Null(menu.options[1].action);
                Assert.Contains(SoundDefOf.Tick_Tiny, SoundDef.Played);

                HostFixture.Draw(menu);
                // Hovering Alice's option makes the menu preview her verb. Picking it starts
                // targeting with that verb and ends the hover preview.
                Event.current = new Event { mousePosition = GUIRecord.Find("Alice").rect.center };
                menu.WindowOnGUI();
                Assert.True(FloatMenuHoverPreview.HasValidHoverNow);
                Pick(menu, "Alice");
                Assert.Same(a.GetVerb, Find.Targeter.targetingSource);
                Assert.False(FloatMenuHoverPreview.HasValidHoverNow);
            }
            finally { Find.Targeter.StopTargeting(); Select(); }
        }
    }
}
