/*
 * Tests how the command bar merges commands when several colonists are selected. It covers merged
 * ability, psycast and apparel-verb buttons, the caster menu that a click on a merged button
 * opens, hover previews, and the throttled multi-selection check. The helpers drive the host's
 * selector, GUI recorder, window stack and targeter directly. Each test selects pawns, then draws
 * or clicks the grid, then checks recorded draw calls, menu options, command state or verb
 * targets. Every test restores selection, targeting and worn packs in finally, so later tests
 * start from the same host state.
 */
using System.Collections.Generic;
using System.Linq;
using Brarevel.CleanCommandBar;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace Mods.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters because they all mutate
    /// the same selector, window stack and targeter.
    /// </summary>
    [Collection("Host")]
    public class Part010_BrarevelCleanCommandBarTests
    {
        private readonly HostFixture host;
        public Part010_BrarevelCleanCommandBarTests(HostFixture host) { this.host = host; }

        /// <summary>
        /// The colonists are looked up by name on every access, so all tests act on the same two
        /// host pawns.
        /// </summary>
        private Pawn Alice => host.Colonist("Alice");
        private Pawn Bob => host.Colonist("Bob");

        /// <summary>Selects these pawns and lets the half-second selection cache expire.</summary>
        internal static void Select(params Pawn[] pawns)
        {
            // Clearing first makes the selection exactly the given pawns, so Select() with no
            // arguments empties it, which is what the finally blocks rely on.
            Find.Selector.ClearSelection();
            foreach (Pawn p in pawns) Find.Selector.Select(p);
            // Moving real time forward by one second, past the half-second window, forces the next
            // grouping check to read the new selection instead of a cached one, as J7
            // demonstrates.
            Time.realtimeAdded += 1f;
        }

        internal static void DrawGrid(params Gizmo[] gizmos)
        {
            // Starting a new frame empties GUIRecord.Frame, so later asserts see only this draw
            // pass.
            GUIRecord.NewFrame();
            GizmoGridDrawer.DrawGizmoGrid(gizmos, 0f, out _);
        }

        /// <summary>Clicks the first button of the grid and returns the menu that opened, if any.</summary>
        internal static FloatMenu ClickGrid(params Gizmo[] gizmos)
        {
            // Removing any open menu first means the returned menu can only have come from this
            // click, and null means the click opened none, as the single-selection test expects.
            Find.WindowStack.TryRemove(typeof(FloatMenu));
            // The click is recorded before drawing so that the draw pass handles it as a press on
            // the grid's first button.
            GUIRecord.ClickAt(new Vector2(37f, Screen.height - 72f));
            GizmoGridDrawer.DrawGizmoGrid(gizmos, 0f, out _);
            return Find.WindowStack.WindowOfType<FloatMenu>();
        }

        internal static void Pick(FloatMenu menu, string label)
        {
            // The menu is drawn once so its options have rects before the click is matched by
            // label.
            HostFixture.Draw(menu);
            HostFixture.Click(menu, label);
        }

        /// <summary>A click on a map cell while targeting: left by default, right to cancel.</summary>
        internal static void ClickMap(IntVec3 cell, int button = 0)
        {
            // The mouse position maps straight onto the cell's x and z; button 1 is the right
            // click that cancels targeting.
            Input.mousePosition = new Vector3(cell.x, cell.z, 0f);
            Event.current = new Event { type = EventType.MouseDown, button = button };
            Find.Targeter.ProcessInputEvents();
        }

        /// <summary>
        /// targetable follows the targeted flag, so untargeted defs are cast by each caster on
        /// itself.
        /// </summary>
        private static AbilityDef Def(string name, bool targeted = true) =>
            new AbilityDef { defName = name, label = name, targetRequired = targeted, verbProperties = new VerbProperties { range = 20f, targetable = targeted } };

        private (Ability a, Ability b, Command_Ability ca, Command_Ability cb) Abilities(AbilityDef def)
        {
            // Each pawn gets its own Ability of the same def; a shared def is what lets the two
            // commands group.
            Ability a = new Ability(Alice, def), b = new Ability(Bob, def);
            return (a, b, new Command_Ability(a, Alice), new Command_Ability(b, Bob));
        }

        /// <summary>
        /// One verb plus CompApparelVerbOwner gives the pack a worn gizmo; the def is a single
        /// static instance, so TakeOffPacks can match it by reference.
        /// </summary>
        private static readonly ThingDef JumpPack = new ThingDef
        {
            defName = "TestJumpPack", label = "jump pack", thingClass = typeof(Apparel),
            verbs = new List<VerbProperties> { new VerbProperties() }, comps = { new CompProperties(typeof(CompApparelVerbOwner)) }
        };

        private static Command_VerbOwner Wear(Pawn pawn)
        {
            Apparel pack = (Apparel)ThingMaker.MakeThing(JumpPack);
            pawn.apparel.Wear(pack);
            // Single also asserts that the pack yields exactly one worn gizmo.
            return (Command_VerbOwner)pack.GetComp<CompApparelVerbOwner>().CompGetWornGizmosExtra().Single();
        }

        private static void TakeOffPacks(params Pawn[] pawns)
        {
            // Removing every pack of this def keeps the colonists from carrying packs into other
            // tests.
            foreach (Pawn p in pawns) p.apparel.WornApparel.RemoveAll(a => a.def == JumpPack);
        }

        [Fact]
        public void J1_GridMergesSameAbilityIntoOneButtonWithAvailableOfTotal()
        {
            // Confirms the mod's initializer was run by the host at startup.
            Assert.Contains("CleanCommandBar_Initializer", HostLoader.ReportFor("010").startupClasses);
            var (_, b, ca, cb) = Abilities(Def("TestBolt"));
            // Only Bob is on cooldown, so the group counts 1 of 2 castable and stays enabled
            // because one member can still cast.
            b.StartCooldown(600);
            Select(Alice, Bob);
            try
            {
                DrawGrid(ca, cb);
                Assert.Single(GUIRecord.Frame, d => d.kind == "Button");
                Assert.Contains(GUIRecord.Frame, d => d.text == "CleanCommandBar.CastableCount:\n1 / 2");
                Assert.False(ca.disabled);
                Assert.False(cb.disabled);
            }
            finally { Select(); }
        }

        [Fact]
        public void GroupWithNoCastableIsDisabledWithFirstReason()
        {
            var (a, b, ca, cb) = Abilities(Def("TestBolt"));
            a.StartCooldown(600);
            b.StartCooldown(600);
            Select(Alice, Bob);
            try
            {
                DrawGrid(ca, cb);
                Assert.True(cb.disabled);
                // With both members on cooldown, the group is disabled with the first member's
                // reason, and 600 ticks reads as 10s.
                Assert.Equal("AbilityOnCooldown(10s)", cb.disabledReason);
                Assert.Contains(GUIRecord.Frame, d => d.text == "CleanCommandBar.CastableCount:\n0 / 2");
            }
            finally { Select(); }
        }

        [Fact]
        public void J2_SameDefsGroupWithoutClickThrough()
        {
            AbilityDef def = Def("TestBolt");
            var (_, _, ca, cb) = Abilities(def);
            Command_Ability other = new Command_Ability(new Ability(Bob, Def("TestOther")), Bob);
            Command_Psycast psycast = new Command_Psycast(new Psycast(Bob, def), Bob);
            Command_VerbOwner va = Wear(Alice), vb = Wear(Bob);
            try
            {
                // None of these commands click through to other members; they merge into one
                // button instead.
                Assert.All(new Command[] { ca, psycast, va }, c => Assert.False(c.alsoClickIfOtherInGroupClicked));
                Select(Alice, Bob);
                Assert.True(ca.GroupsWith(cb));
                Assert.False(ca.GroupsWith(other));
                Assert.True(va.GroupsWith(vb));
                // Once only Alice is selected, even commands with the same def stop grouping,
                // because grouping depends on multi-selection.
                Select(Alice);
                Assert.False(ca.GroupsWith(cb));
                Assert.False(va.GroupsWith(vb));
            }
            finally { TakeOffPacks(Alice, Bob); Select(); }
        }

        [Fact]
        public void J3_PsycastAndVerbLabelsFollowTheGroupOnlyInMultiSelection()
        {
            AbilityDef def = Def("TestPsyBolt");
            def.psyfocusCost = 0.1f;
            Psycast a = new Psycast(Alice, def);
            a.StartCooldown(600);
            Command_Psycast single = new Command_Psycast(a, Alice);
            Command_VerbOwner va = Wear(Alice), vb = Wear(Bob);
            try
            {
                // With a single selection the psycast keeps its normal disabled state and shows
                // its 0.1 psyfocus cost as 10%, and the pack label includes the wearer.
                Select(Alice);
                DrawGrid(single);
                Assert.True(single.disabled);
                Assert.Contains(GUIRecord.Frame, d => d.text == "10%");
                Assert.Equal("Jump pack (Alice)", va.Label);

                Command_Psycast ca = new Command_Psycast(a, Alice), cb = new Command_Psycast(new Psycast(Bob, def), Bob);
                Select(Alice, Bob);
                // With both selected, the psycast group shows 1 / 2 because Alice's psycast is
                // still cooling down, the packs show 2 / 2, and the pack label drops the wearer.
                DrawGrid(ca, cb, va, vb);
                Assert.False(ca.disabled);
                Assert.Contains(GUIRecord.Frame, d => d.text == "CleanCommandBar.CastableCount:\n1 / 2");
                Assert.Contains(GUIRecord.Frame, d => d.text == "CleanCommandBar.CastableCount:\n2 / 2");
                Assert.Equal("Jump pack", va.Label);
            }
            finally { TakeOffPacks(Alice, Bob); Select(); }
        }

        [Fact]
        public void J4_AbilityMenuPicksOneCasterOrCastsAllAtTheTarget()
        {
            var (a, b, ca, cb) = Abilities(Def("TestBolt"));
            Select(Alice, Bob);
            try
            {
                // Clearing recorded sounds lets the test check that opening the menu plays the
                // tiny tick.
                SoundDef.Played.Clear();
                FloatMenu menu = ClickGrid(ca, cb);
                // The cast-all entry, with the caster count, comes first, followed by one entry
                // per caster in command order.
                Assert.Equal(new[] { "CleanCommandBar.CastAll: 2", "Alice", "Bob" }, menu.options.Select(o => o.Label));
                Assert.Contains(SoundDefOf.Tick_Tiny, SoundDef.Played);
                Pick(menu, "Bob");
                // Picking one caster starts targeting with that caster's own verb.
                Assert.Same(b.verb, Find.Targeter.targetingSource);
                Find.Targeter.StopTargeting();

                Pick(ClickGrid(ca, cb), "CleanCommandBar.CastAll: 2");
                IntVec3 cell = new IntVec3(10, 0, 10);
                // A right click cancels the cast-all targeting, so no target is ordered.
                ClickMap(cell, 1);
                Assert.False(b.verb.orderedTarget.IsValid);
                Pick(ClickGrid(ca, cb), "CleanCommandBar.CastAll: 2");
                // A left click orders both casters' verbs at the same cell.
                ClickMap(cell);
                Assert.Equal(cell, a.verb.orderedTarget.Cell);
                Assert.Equal(cell, b.verb.orderedTarget.Cell);
            }
            finally { Find.Targeter.StopTargeting(); Select(); }
        }

        [Fact]
        public void UntargetedCastAllCastsOnEachCaster_AndUnusableEntryHasNoAction()
        {
            var (a, b, ca, cb) = Abilities(Def("TestShield", targeted: false));
            Select(Alice, Bob);
            try
            {
                // An untargeted cast-all fires at once, each caster targeting itself.
                Pick(ClickGrid(ca, cb), "CleanCommandBar.CastAll: 2");
                Assert.Same(Alice, a.verb.currentTarget.Thing);
                Assert.Same(Bob, b.verb.currentTarget.Thing);

                b.StartCooldown(600);
                FloatMenu menu = ClickGrid(ca, cb);
                // The caster on cooldown is listed with its reason, and with only one usable
                // caster no cast-all entry appears.
                Assert.Equal(new[] { "Alice", "Bob - AbilityOnCooldown(10s)" }, menu.options.Select(o => o.Label));
                Assert.Null(menu.options[1].action);
                Pick(menu, "Alice");
                // Picking Alice queues the cast on her own ability, targeting herself.
                Assert.Same(Alice, a.queuedTarget.Thing);
            }
            finally { Select(); }
        }

        [Fact]
        public void WorldTargetedAbilityOffersNoCastAllAndStartsWorldTargeting()
        {
            AbilityDef def = Def("TestSkip");
            // A world-cell ability gets no cast-all entry, and picking a caster opens world
            // targeting instead.
            def.targetWorldCell = true;
            var (_, _, ca, cb) = Abilities(def);
            Select(Alice, Bob);
            try
            {
                FloatMenu menu = ClickGrid(ca, cb);
                Assert.Equal(new[] { "Alice", "Bob" }, menu.options.Select(o => o.Label));
                Pick(menu, "Alice");
                Assert.True(Find.WorldTargeter.IsTargeting);
            }
            finally { Select(); }
        }

        [Fact]
        public void SingleSelectionKeepsTheGameBehaviour()
        {
            var (a, _, ca, cb) = Abilities(Def("TestBolt"));
            Select(Alice);
            try
            {
                // With one pawn selected, the click opens no menu and starts targeting directly.
                Assert.Null(ClickGrid(ca));
                Assert.Same(a.verb, Find.Targeter.targetingSource);
            }
            finally { Find.Targeter.StopTargeting(); Select(); }
        }

        [Fact]
        public void J5_ApparelMenuJoinsTargetingOrCastsAllAtTheTarget()
        {
            Command_VerbOwner va = Wear(Alice), vb = Wear(Bob);
            Select(Alice, Bob);
            try
            {
                FloatMenu menu = ClickGrid(va, vb);
                // Apparel entries append the remaining charges to each caster's name.
                Assert.Equal(new[] { "CleanCommandBar.CastAll: 2", "Alice - Charges: 1 / 1", "Bob - Charges: 1 / 1" }, menu.options.Select(o => o.Label));
                Pick(menu, "Alice");
                Assert.Same(va.verb, Find.Targeter.targetingSource);
                Pick(ClickGrid(va, vb), "Bob");
                // Picking a second wearer while targeting adds that wearer to the targeter's
                // additional pawns rather than restarting targeting.
                Assert.Contains(Bob, Find.Targeter.targetingSourceAdditionalPawns);
                Find.Targeter.StopTargeting();

                Pick(ClickGrid(va, vb), "CleanCommandBar.CastAll: 2");
                IntVec3 cell = new IntVec3(12, 0, 8);
                ClickMap(cell, 1);
                // After the right-click cancel, Bob's pack verb holds no target.
                Assert.False(vb.verb.currentTarget.IsValid);
                Pick(ClickGrid(va, vb), "CleanCommandBar.CastAll: 2");
                ClickMap(cell);
                Assert.Equal(cell, va.verb.orderedTarget.Cell);
                // After the left click, Alice's pack gets an ordered target and Bob's verb a
                // current target at the same cell.
                Assert.Equal(cell, vb.verb.currentTarget.Cell);
            }
            finally { Find.Targeter.StopTargeting(); TakeOffPacks(Alice, Bob); Select(); }
        }

        [Fact]
        public void ApparelWithoutChargesIsListedUnusable()
        {
            Command_VerbOwner va = Wear(Alice), vb = Wear(Bob);
            // Alice's last worn apparel is the pack just put on, so her pack now has no charges.
            va.verb.CasterPawn.apparel.WornApparel.Last().GetComp<CompApparelVerbOwner>().remainingCharges = 0;
            Select(Alice, Bob);
            try
            {
                FloatMenu menu = ClickGrid(va, vb);
                // Usable entries are listed before unusable ones, so Bob comes first even though
                // Alice's command is first; the empty pack has no action and there is no cast-all
                // entry.
                Assert.Equal(new[] { "Bob - Charges: 1 / 1", "Alice - CommandNoCharges(Jump pack)" }, menu.options.Select(o => o.Label));
                Assert.Null(menu.options[1].action);
            }
            finally { TakeOffPacks(Alice, Bob); Select(); }
        }

        [Fact]
        public void J6_HoveredEntryPreviewsCasterArrowAndRangeForTwoFrames()
        {
            var (_, _, ca, cb) = Abilities(Def("TestBolt"));
            Select(Alice, Bob);
            try
            {
                FloatMenu menu = ClickGrid(ca, cb);
                HostFixture.Draw(menu);
                // Placing the mouse over Bob's option and redrawing the menu registers the hover
                // that the map UI then previews.
                Event.current = new Event { mousePosition = GUIRecord.Find("Bob").rect.center };
                menu.WindowOnGUI();
                GUIRecord.NewFrame();
                MapGizmoUtility.MapUIOnGUI();
                MapGizmoUtility.MapUIUpdate();
                // The preview draws an arrow at Bob's draw position and a range ring centred on
                // his cell.
                Assert.Contains(GUIRecord.Frame, d => d.kind == "Arrow" && d.rect.x == Bob.DrawPos.x && d.rect.y == Bob.DrawPos.z);
                Assert.Contains(GUIRecord.Frame, d => d.kind == "RadiusRing" && d.rect.center.x == Bob.Position.x);

                // Three frames later the preview has expired, since a hover lasts only two frames.
                Time.frameCount += 3;
                GUIRecord.NewFrame();
                MapGizmoUtility.MapUIOnGUI();
                Assert.DoesNotContain(GUIRecord.Frame, d => d.kind == "Arrow");
            }
            finally { Find.WindowStack.TryRemove(typeof(FloatMenu)); Select(); }
        }

        [Fact]
        public void J7_MultiSelectionIsReadAtMostEveryHalfSecond()
        {
            Select(Alice, Bob);
            try
            {
                // The first read caches true; clearing the selection leaves it true inside the
                // half-second window, and only after a second passes does a fresh read return
                // false.
                Assert.True(TimeThrottle.IsMultiSelectionActive());
                Find.Selector.ClearSelection();
                Assert.True(TimeThrottle.IsMultiSelectionActive());
                Time.realtimeAdded += 1f;
                Assert.False(TimeThrottle.IsMultiSelectionActive());
            }
            finally { Select(); }
        }
    }
}
