/*
 * Tests for the bills-tab part, each run against a fresh smithing table spawned on the host map
 * and selected before the tab is built. xUnit builds a new instance per test, so the constructor
 * and Dispose bracket every test: the constructor resets the settings that tests change, and
 * Dispose closes the tab and windows and removes spawned things. Tests drive the tab through
 * GUIRecord: Draw records a fresh frame, Click acts on the last frame, and the asserts read what
 * was recorded. Static state such as TabBillsDrawer.Selections and LockedSelection outlives a
 * test, so Dispose clears it.
 */
using System;
using System.Linq;
using BelriRen;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace Mods.Tests
{
    /// <summary>
    /// Shares the one HostFixture with the other classes in this collection; xUnit runs a
    /// collection's tests one at a time, which these tests need because they change static
    /// settings, the selector and the window stack.
    /// </summary>
    [Collection("Host")]
    public class Part014_BelriRenTests : IDisposable
    {
        private readonly HostFixture host;
        /// <summary>
        /// Spawned anew for each test at (10, 0, 10) and destroyed in Dispose.
        /// </summary>
        private readonly Building_WorkTable table;
        private readonly ITab_Bills tab;

        public Part014_BelriRenTests(HostFixture host)
        {
            this.host = host;
            // 015's side-by-side layout, on by default, draws the tab in place of this part's.
            BelriRenExpansion.BelriRenExpansionMod.Settings.SideBySideRecipes = false;
            // J2 turns the mod off and J5 switches list modes; both are set back to these values
            // before every test.
            Settings.EnabledMod = true;
            Settings.RecipeListMode = 0;
            table = (Building_WorkTable)GenSpawn.Spawn(Def("TableSmithing"), new IntVec3(10, 0, 10), host.Map);
            Find.Selector.ClearSelection();
            Find.Selector.Select(table);
            tab = new ITab_Bills();
        }

        public void Dispose()
        {
            // Closing the inspect tab empties TabBillsDrawer.Selections and clears LastSelTable,
            // as J1 checks, so no selection carries into the next test.
            new MainTabWindow_Inspect().CloseOpenTab();
            // A lock, as J14 sets, is dropped explicitly so the next test starts unlocked.
            TabBillsDrawer.LockedSelection = null;
            Find.Selector.ClearSelection();
            // The windows are copied to a list first because closing one changes the stack being
            // enumerated.
            foreach (Window w in Find.WindowStack.Windows.Where(w => w is FloatMenu || w is Dialog_ModSettings || w is Dialog_BillConfig).ToList()) w.Close();
            // Plasteel and wood logs are the things these tests can leave on the map; ToList again
            // keeps Destroy from changing the list being enumerated.
            foreach (Thing t in host.Map.listerThings.AllThings.Where(t => t.def.defName is "Plasteel" or "WoodLog").ToList()) t.Destroy();
            table.Destroy();
            // Restores the other part's default, which the constructor switched off.
            BelriRenExpansion.BelriRenExpansionMod.Settings.SideBySideRecipes = true;
        }

        private static ThingDef Def(string name) => DefDatabase<ThingDef>.GetNamed(name);
        private static RecipeDef Recipe(string name) => DefDatabase<RecipeDef>.GetNamed(name);

        /// <summary>
        /// The asserts after this read only what this one draw of the tab recorded.
        /// </summary>
        private void Draw()
        {
            GUIRecord.NewFrame();
            tab.DoTabGUI();
        }

        /// <summary>The first frame sizes the new tab (its constructor leaves the full width); the second draws it at that size.</summary>
        private void Open()
        {
            Draw();
            Draw();
        }

        /// <summary>
        /// Acts on a control recorded by the last frame and redraws so the tab handles the click;
        /// callers often Draw again to see the result.
        /// </summary>
        private void Click(string text)
        {
            GUIRecord.ClickOn(text);
            tab.DoTabGUI();
        }

        /// <summary>
        /// The last Draw shows the knife's details column, as J1 finds "Ingredients:" only after
        /// it.
        /// </summary>
        private void SelectKnife()
        {
            Open();
            Click("Make knife");
            Draw();
        }

        /// <summary>
        /// Draws the float menu a click left open so its options are recorded and can be clicked.
        /// </summary>
        private static FloatMenu OpenMenu() => HostFixture.Draw(Find.WindowStack.WindowOfType<FloatMenu>());

        /// <summary>
        /// With no selection the tab is the left part plus 8; each selection adds a 484 column and
        /// 16; with a left part of 300 that is 308, then 808 after picking the knife.
        /// </summary>
        [Fact]
        public void J1_TwoPaneTabWidensPerSelectionAndShrinksOnClose()
        {
            float left = ITab_Bills_Constructor_Patch.leftPartWidth;
            Open();
            Assert.Equal(left + 8f, tab.Size.x);

            Click("Make knife");
            Draw();
            Assert.Single(TabBillsDrawer.Selections);
            Assert.Equal(left + 484f + 16f + 8f, tab.Size.x);
            Assert.NotNull(GUIRecord.Find("Ingredients:"));

            tab.CloseTab();
            Assert.Equal(left + 8f, tab.Size.x);
            new MainTabWindow_Inspect().CloseOpenTab();
            Assert.Empty(TabBillsDrawer.Selections);
            Assert.Null(TabBillsDrawer.LastSelTable);
        }

        /// <summary>
        /// A bill is queued first so the classic tab has a "Make knife" row to find; the finally
        /// turns the mod back on if an assert fails.
        /// </summary>
        [Fact]
        public void J2_OnOffIconSwitchesToTheClassicTab()
        {
            table.billStack.AddBill(Recipe("Make_MeleeWeapon_Knife").MakeNewBill());
            Open();
            Click("BelriRen/Checkbox_Checked");
            try
            {
                Assert.False(Settings.EnabledMod);
                // Off, the tab keeps the classic 420 by 480 size, and closing the tab or the
                // inspect pane leaves it unchanged.
                Assert.Equal(new Vector2(420f, 480f), tab.Size);
                Draw();
                Assert.NotNull(GUIRecord.Find("Make knife"));
                Assert.DoesNotContain(GUIRecord.Frame, d => d.kind == "TextField");
                tab.CloseTab();
                Assert.Equal(new Vector2(420f, 480f), tab.Size);
                new MainTabWindow_Inspect().CloseOpenTab();
                Assert.Equal(new Vector2(420f, 480f), tab.Size);
                Click("BelriRen/Checkbox_Empty");
                Assert.True(Settings.EnabledMod);
            }
            finally { Settings.EnabledMod = true; }
        }

        /// <summary>
        /// The DEV button is clicked only with dev mode on; the finally turns it off again even
        /// when the assert fails.
        /// </summary>
        [Fact]
        public void J3_DevButtonLogsBillsAndRecipes()
        {
            Prefs.DevMode = true;
            try
            {
                Open();
                Click("DEV");
                Assert.True(Log.Has("Message", "Recipe[0] Make knife"));
            }
            finally { Prefs.DevMode = false; }
        }

        /// <summary>
        /// Draws the mod's settings dialog, checks the first tab's label, then switches to the
        /// experimental tab and looks for its preview controls.
        /// </summary>
        [Fact]
        public void J4_SettingsWindowShowsItsTabsAndPreviewBars()
        {
            Dialog_ModSettings dialog = HostFixture.Draw(new Dialog_ModSettings(host.ModOf<BelriRenMod>()));
            Assert.NotNull(GUIRecord.Find("BelriRenEnabledMod"));
            HostFixture.Click(dialog, "SettingsExperimentalTab");
            Assert.NotNull(GUIRecord.Find("Medium value"));
            Assert.NotNull(GUIRecord.Find("UseNonLinearBars"));
        }

        /// <summary>
        /// The gear is found by its texture and clicked by position, and the tab is drawn once to
        /// handle that click.
        /// </summary>
        [Fact]
        public void J4_GearInTheTabOpensTheSettings()
        {
            SelectKnife();
            Drawn gear = GUIRecord.Frame.First(d => d.text == "BelriRen/Settings");
            GUIRecord.ClickAt(gear.rect.center);
            tab.DoTabGUI();
            Assert.True(Find.WindowStack.IsOpen<Dialog_ModSettings>());
        }

        /// <summary>
        /// Mode 0 lists recipe labels, mode 1 draws ingredient icons, and mode 2 groups by category
        /// behind headers that toggle between "-" and "+".
        /// </summary>
        [Fact]
        public void J5_RecipeListDrawsItsThreeModes()
        {
            Open();
            Assert.NotNull(GUIRecord.Find("Make revolver"));

            Settings.RecipeListMode = 1;
            Draw();
            Assert.Contains(GUIRecord.Frame, d => d.kind == "ThingIcon" && d.text == "plasteel");

            Settings.RecipeListMode = 2;
            Draw();
            Click("- Melee weapons");
            Draw();
            Assert.NotNull(GUIRecord.Find("+ Melee weapons"));
            Assert.DoesNotContain(GUIRecord.Frame, d => d.text == "Make knife");
            Click("+ Melee weapons");
            Draw();
            Assert.Contains(GUIRecord.Frame, d => d.text == "Make knife");
        }

        /// <summary>
        /// A building precept for the knife adds a styled entry with the precept's name capitalized
        /// but the knife's own recipe; the ideo is removed in the finally so other tests see no
        /// styled entry.
        /// </summary>
        [Fact]
        public void J5_IdeologyBuildingsAddAStyledEntry()
        {
            Ideo ideo = new Ideo();
            ideo.cachedPossibleBuildings.Add(new Precept_Building { name = "royal knife", ThingDef = Def("MeleeWeapon_Knife") });
            Faction.OfPlayer.ideos.ideos.Add(ideo);
            try
            {
                RecipeHolder styled = Utils.GetAvailableRecipes(table).Single(h => h.style != null);
                Assert.Equal("RecipeMake(Royal knife)", styled.label);
                Assert.Equal(Recipe("Make_MeleeWeapon_Knife"), styled.recipe);
            }
            finally { Faction.OfPlayer.ideos.ideos.Remove(ideo); }
        }

        [Fact]
        public void J5_UnresearchedRecipeIsListedAsAPrototype()
        {
            RecipeDef revolver = Recipe("Make_Gun_Revolver");
            revolver.researchPrerequisite = new ResearchProjectDef { defName = "Test_Research" };
            try
            {
                Assert.Contains(Utils.GetAvailableRecipes(table), h => h.recipe == revolver && h.label == "RR_PrototypePrefix Make revolver");
                Assert.DoesNotContain(Utils.GetAvailableRecipes(table), h => h.label == "Make revolver");
            }
            finally { revolver.researchPrerequisite = null; }
        }

        /// <summary>
        /// A plain word matches labels; "@" a category, "%" an apparel layer and "#" a mod, each
        /// here picking exactly one recipe.
        /// </summary>
        [Fact]
        public void J6_SearchFiltersByWordCategoryApparelLayerAndMod()
        {
            var all = Utils.GetAvailableRecipes(table);
            Assert.Equal(new[] { "Make revolver" }, TabBillsDrawer.FilterRecipes(all, "revolver").Select(h => h.label));
            Assert.Equal(new[] { "Make knife" }, TabBillsDrawer.FilterRecipes(all, "@melee").Select(h => h.label));
            Assert.Equal(new[] { "Make parka" }, TabBillsDrawer.FilterRecipes(all, "%shell").Select(h => h.label));
            Assert.Equal(new[] { "Make autopistol" }, TabBillsDrawer.FilterRecipes(all, "#combat").Select(h => h.label));

            Draw();
            // The filter tip lists the category names that "@" can match.
            Drawn tip = GUIRecord.Frame.First(d => d.kind == "Tip" && d.text.StartsWith("BillFilterTip"));
            Assert.Contains("meleeweapons", tip.text);
        }

        [Fact]
        public void J7_DetailsColumnShowsIngredientsAndStatBars()
        {
            Open();
            Click("Make revolver");
            Draw();
            RecipeSelection selection = TabBillsDrawer.Selections.Single();
            StatCache.StatRecord dps = selection.statCache.AllStats.Single(s => s.category == StatRequestWorker.StatCategoryEnum.RangedDamage);
            Assert.True(dps.valueRaw > 0f);
            Assert.NotNull(GUIRecord.Find("StatDPS"));
            Assert.NotNull(GUIRecord.Find("StatRange"));
            Assert.NotNull(GUIRecord.Find("x30"));
            Assert.NotNull(GUIRecord.Find("VanillaFactionsExpanded.UsableWithShield"));
        }

        /// <summary>
        /// The default ammo is FMJ; choosing HP through its icon and the menu recomputes the stats:
        /// damage rises and penetration falls.
        /// </summary>
        [Fact]
        public void J7_CombatExtendedWeaponShowsItsAmmoAndFollowsTheChosenOne()
        {
            Assert.True(ModIntegration.CombatExtendedActive);
            Open();
            Click("Make autopistol");
            Draw();
            RecipeSelection selection = TabBillsDrawer.Selections.Single();
            Assert.Equal("Ammo_Pistol_FMJ", selection.ammo.defName);
            float Stat(StatRequestWorker.StatCategoryEnum c) => selection.statCache.AllStats.Single(s => s.category == c).valueRaw;
            float fmjDps = Stat(StatRequestWorker.StatCategoryEnum.RangedDamage), fmjPen = Stat(StatRequestWorker.StatCategoryEnum.RangedArmorPenetration);

            Click("Things/Ammo/Pistol/HP");
            HostFixture.Click(OpenMenu(), "SelectThisAmmo");
            Draw();
            Assert.Equal("Ammo_Pistol_HP", selection.ammo.defName);
            Assert.True(Stat(StatRequestWorker.StatCategoryEnum.RangedDamage) > fmjDps);
            Assert.True(Stat(StatRequestWorker.StatCategoryEnum.RangedArmorPenetration) < fmjPen);
        }

        [Fact]
        public void J8_IngredientMenuFindsOnMapAndQueuesACraft()
        {
            // Spawned at (20, 0, 20) so FindOnMap has something to select.
            Thing plasteel = GenSpawn.Spawn(Def("Plasteel"), new IntVec3(20, 0, 20), host.Map);
            SelectKnife();
            Click("Things/Item/Resource/Plasteel");
            FloatMenu menu = OpenMenu();
            Assert.Contains(menu.options, o => o.Label == "OpenInfoDialog (Plasteel)");
            HostFixture.Click(menu, "FindOnMap");
            Assert.True(Find.Selector.IsSelected(plasteel));

            // A count of 2 becomes a knife bill on this table repeated twice.
            TabBillsDrawer.Selections.Single().OpenIngredientMenu(Def("MeleeWeapon_Knife"), 2, false);
            HostFixture.Click(OpenMenu(), "CreateTaskOnAvailableWorkbench");
            Bill_Production bill = (Bill_Production)table.billStack.Bills.Single();
            Assert.Equal(Recipe("Make_MeleeWeapon_Knife"), bill.recipe);
            Assert.Equal(2, bill.repeatCount);
        }

        /// <summary>
        /// Maximizing DPS from any material adds a second selection in plasteel; comparison marks
        /// the new one 1 and the previous one -1 for that stat.
        /// </summary>
        [Fact]
        public void J9_J10_IdeaMenuMaximizesAStatAndComparesWithThePreviousMaterial()
        {
            SelectKnife();
            Click("BelriRen/Idea");
            FloatMenu menu = OpenMenu();
            Assert.Contains(menu.options, o => o.Label == "SelectMaterial");
            HostFixture.Click(menu, "MaximizeFromAnyMaterial");
            HostFixture.Click(OpenMenu(), "StatMaximize(StatDPS)");

            Assert.Equal(2, TabBillsDrawer.Selections.Count);
            RecipeSelection previous = TabBillsDrawer.Selections[0], current = TabBillsDrawer.Selections[1];
            Assert.Equal(Def("Plasteel"), current.material);
            Assert.Equal(1, current.statCache.AllStats.First(s => s.label == "StatDPS").compareResult);
            Assert.Equal(-1, previous.statCache.AllStats.First(s => s.label == "StatDPS").compareResult);
        }

        /// <summary>
        /// Each material's label shows stock over need; none is spawned here, so the stock reads 0.
        /// </summary>
        [Fact]
        public void J9_SelectMaterialShowsStockAndNeed()
        {
            SelectKnife();
            Click("BelriRen/Idea");
            HostFixture.Click(OpenMenu(), "SelectMaterial");
            FloatMenu materials = OpenMenu();
            Assert.Contains(materials.options, o => o.Label.Contains("Plasteel (0/20)"));
            HostFixture.Click(materials, "Wood (0/20)");
            Assert.Equal(Def("WoodLog"), TabBillsDrawer.Selections.Last().material);
        }

        /// <summary>
        /// Two selections of a recipe with no product share no stat, so comparing them posts the
        /// failure message; they were added without the tab, so the test clears them itself.
        /// </summary>
        [Fact]
        public void J10_CompareWithoutACommonStatTellsSo()
        {
            var noProduct = new RecipeDef { defName = "Test_NoProduct", label = "no product" };
            TabBillsDrawer.Selections.Add(new RecipeSelection { SelectedRecipe = noProduct });
            TabBillsDrawer.Selections.Add(new RecipeSelection { SelectedRecipe = noProduct });
            RecipeComparator.TryCompareSelections(false);
            Assert.True(Messages.Has("CompareRecipesFail"));
            TabBillsDrawer.Selections.Clear();
        }

        /// <summary>
        /// AddBill queues the knife and the revolver bill is added directly; the revolver's tip
        /// names plasteel as what it lacks, and copying the knife row puts the copy right after it.
        /// </summary>
        [Fact]
        public void J11_BillQueueAddsCopiesAfterAndExplainsWhyABillCannotRun()
        {
            SelectKnife();
            Click("AddBill");
            table.billStack.AddBill(Recipe("Make_Gun_Revolver").MakeNewBill());
            Draw();
            Drawn tip = GUIRecord.Frame.First(d => d.kind == "Tip" && d.text.StartsWith("BillCannotRun"));
            Assert.Contains("plasteel", tip.text);

            Click("Make knife 1x");
            Click("CopyBill");
            Assert.Equal(new[] { "Make_MeleeWeapon_Knife", "Make_MeleeWeapon_Knife", "Make_Gun_Revolver" }, table.billStack.Bills.Select(b => b.recipe.defName));
        }

        /// <summary>
        /// The hover takes two frames with the mouse over the row before the tab's private field,
        /// read by reflection, holds the bill.
        /// </summary>
        [Fact]
        public void J11_HoveredBillReachesTheTabAndTheDetailsDialogRecaches()
        {
            table.billStack.AddBill(Recipe("Make_MeleeWeapon_Knife").MakeNewBill());
            SelectKnife();
            Vector2 row = GUIRecord.Find("Make knife 1x").rect.center;
            for (int i = 0; i < 2; i++)
            {
                GUIRecord.NewFrame();
                Event.current.mousePosition = row;
                tab.DoTabGUI();
            }
            Assert.Same(table.billStack.Bills[0], ITab_Bills_FillTab_Patch.fieldHoveredBill.GetValue(tab));

            // Closing the details dialog must leave a new stat cache on the selection.
            StatCache before = TabBillsDrawer.Selections.Single().statCache;
            Click("Details");
            Find.WindowStack.WindowOfType<Dialog_BillConfig>().Close();
            Assert.NotSame(before, TabBillsDrawer.Selections.Single().statCache);
        }

        [Fact]
        public void J11_BenchButtonsCopyAndLinkPasteBillsAndTheRowBreaksTheLink()
        {
            table.billStack.AddBill(Recipe("Make_MeleeWeapon_Knife").MakeNewBill());
            Open();
            // Per-row copy buttons share this texture; only the bench-wide one sits in the top 24
            // pixels.
            Drawn copyAll = GUIRecord.Frame.First(d => d.text == "UI/Buttons/Copy" && d.rect.y < 24f);
            GUIRecord.ClickAt(copyAll.rect.center);
            tab.DoTabGUI();

            var other = (Building_WorkTable)GenSpawn.Spawn(Def("TableSmithing"), new IntVec3(16, 0, 10), host.Map);
            try
            {
                Find.Selector.ClearSelection();
                Find.Selector.Select(other);
                Open();
                // Pastes the copied bills onto the second table as linked bills; breaking the link
                // from the row clears it. The second table is destroyed in the finally.
                Click("ImprovedWorkbenches/Link");
                var pasted = (Bill_Production)other.billStack.Bills.Single();
                Assert.True(BetterWorkbenchesIntegration.IsLinkedBill(pasted));
                Draw();
                Click("ImprovedWorkbenches/BreakLink");
                Assert.False(BetterWorkbenchesIntegration.IsLinkedBill(pasted));
            }
            finally { other.Destroy(); }
        }

        [Fact]
        public void J12_GlowHintPlaysOverTheIdeaButton()
        {
            // Resetting the shown count by reflection lets the hint play again whatever earlier
            // tests did.
            typeof(TabBillsDrawer).Assembly.GetType("BelriRen.GlowDrawer").GetField("ShowedTimes").SetValue(null, 0);
            Open();
            Click("Make knife");
            Assert.Contains(GUIRecord.Frame, d => d.text == "BelriRen/Glow");
        }

        /// <summary>
        /// The host's start already ran the stat scan; LoadedGame must drop any lock left from a
        /// previous game.
        /// </summary>
        [Fact]
        public void J13_GameComponentFinishesTheScanAndDropsTheLock()
        {
            ModIntegration component = Current.Game.GetComponent<ModIntegration>();
            Assert.True(StatRequestWorker.PostScanFinished);
            Assert.True(StatRequestWorker.ValuesRangeByCategory.ContainsKey(StatRequestWorker.StatCategoryEnum.MechDPS));
            TabBillsDrawer.LockedSelection = new RecipeSelection();
            component.LoadedGame();
            Assert.Null(TabBillsDrawer.LockedSelection);
        }

        /// <summary>
        /// Locking the knife keeps it when the revolver is picked, so both selections stay, in that
        /// order, and both belong to this table.
        /// </summary>
        [Fact]
        public void J14_LockedSelectionStaysBesideTheNextOne()
        {
            SelectKnife();
            Click("BelriRen/Unlocked");
            Click("Make revolver");
            Assert.Equal(new[] { "Make_MeleeWeapon_Knife", "Make_Gun_Revolver" }, TabBillsDrawer.Selections.Select(s => s.SelectedRecipe.defName));
            Assert.All(TabBillsDrawer.Selections, s => Assert.Same(table, s.workTable));
        }
    }
}
