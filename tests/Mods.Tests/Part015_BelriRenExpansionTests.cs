/*
 * Drives a smithing bench's bills tab through a recording GUI to test recipe hiding, quick-add
 * bills, missing-ingredient marks, sorting, the top bar, bill row buttons, a loadout button and
 * the side-by-side layout. xUnit makes a new instance for every test, so the constructor resets
 * the settings, spawns and selects a fresh bench, and creates a new tab. Dispose restores the
 * settings, unhides the three recipes, closes the tab, selection and settings dialogs, and
 * destroys every bench and plasteel on the map. Draw records a new frame, while Click and ClickAt
 * queue a click and run one tab pass to handle it.
 */
using System;
using System.IO;
using System.Linq;
using BelriRen;
using BelriRenExpansion;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part015_BelriRenExpansionTests : IDisposable
    {
        /// <summary>
        /// These are the recipes the tests hide. Dispose unhides each one both everywhere and for
        /// the smithing bench type.
        /// </summary>
        private static readonly string[] Recipes = { "Make_MeleeWeapon_Knife", "Make_Gun_Revolver", "Make_Apparel_Parka" };
        private readonly HostFixture host;
        private readonly Building_WorkTable table;
        /// <summary>
        /// Not readonly: tests that need a new bench or layout replace the tab with a fresh one.
        /// </summary>
        private ITab_Bills tab;

        public Part015_BelriRenExpansionTests(HostFixture host)
        {
            this.host = host;
            // Sets the base mod's settings: enabled, with recipe list mode 0, which J6 switches to
            // 1 and back.
            Settings.EnabledMod = true;
            Settings.RecipeListMode = 0;
            // Most jobs hook 014's single-panel tab; J12 turns the side-by-side layout on itself.
            BelriRenExpansionMod.Settings.SideBySideRecipes = false;
            table = SpawnTable(new IntVec3(14, 0, 14));
            tab = new ITab_Bills();
        }

        public void Dispose()
        {
            var settings = BelriRenExpansionMod.Settings;
            settings.HideScope = HideScope.Everywhere;
            settings.ShowQuickAddBillButton = false;
            settings.MatchVanillaRecipeSorting = true;
            settings.SideBySideRecipes = true;
            foreach (string recipe in Recipes)
            {
                Component.SetHiddenEverywhere(recipe, false);
                Component.SetHiddenForWorkbenchType("TableSmithing", recipe, false);
            }
            TabBillsDrawer.shouldRefreshFilter = true;
            new MainTabWindow_Inspect().CloseOpenTab();
            Find.Selector.ClearSelection();
            foreach (Window w in Find.WindowStack.Windows.Where(w => w is Dialog_ModSettings).ToList()) w.Close();
            // Removes every smithing bench, including those tests spawn beside the constructor's,
            // and any plasteel left by J6.
            foreach (Thing t in host.Map.listerThings.AllThings.Where(t => t.def.defName is "TableSmithing" or "Plasteel").ToList()) t.Destroy();
        }

        private static BelriRenExpansionGameComponent Component => BelriRenExpansionGameComponent.Current;

        private Building_WorkTable SpawnTable(IntVec3 cell)
        {
            var bench = (Building_WorkTable)GenSpawn.Spawn(DefDatabase<ThingDef>.GetNamed("TableSmithing"), cell, host.Map);
            Find.Selector.ClearSelection();
            Find.Selector.Select(bench);
            return bench;
        }

        private void Draw()
        {
            GUIRecord.NewFrame();
            tab.DoTabGUI();
        }

        /// <summary>The first frame sizes the new tab; the second draws it at that size.</summary>
        private void Open()
        {
            Draw();
            Draw();
        }

        private void Click(string text)
        {
            GUIRecord.ClickOn(text);
            // The tab pass right after the click is what acts on it. The next Draw records the
            // result.
            tab.DoTabGUI();
        }

        private void ClickAt(Drawn drawn)
        {
            GUIRecord.ClickAt(drawn.rect.center);
            tab.DoTabGUI();
        }

        /// <summary>The control with this text drawn in the same row as the label.</summary>
        private static Drawn InRow(string label, string text) =>
            GUIRecord.Frame.First(d => d.text == text && Mathf.Abs(d.rect.center.y - GUIRecord.Find(label).rect.center.y) < 10f);

        /// <summary>
        /// Looks only at the current frame, so it needs a Draw after any change.
        /// </summary>
        private static bool Shown(string label) => GUIRecord.Frame.Any(d => d.text == label);

        private static float[] RowsOf(params string[] labels) => labels.Select(l => GUIRecord.Find(l).rect.y).ToArray();

        [Fact]
        public void J1_J2_EyeButtonHidesARecipeAndTheHiddenViewUnhidesIt()
        {
            Open();
            // Hiding under the default everywhere scope records the knife in the game component
            // and drops it from the list on the next frame.
            ClickAt(InRow("Make knife", "BelriRenExpansion/HideRecipe"));
            Assert.True(Component.IsHiddenEverywhere("Make_MeleeWeapon_Knife"));
            Draw();
            Assert.False(Shown("Make knife"));

            // The eye button near the top (y below 10) switches to the hidden view, which lists
            // the knife but not the still visible revolver.
            ClickAt(GUIRecord.Frame.First(d => d.text == "BelriRenExpansion/HideRecipe" && d.rect.y < 10f));
            Draw();
            Assert.True(Shown("Make knife"));
            Assert.False(Shown("Make revolver"));

            // Unhiding from that view clears the everywhere record, and the revolver shows again
            // on the next frame.
            ClickAt(InRow("Make knife", "BelriRenExpansion/ShowRecipe"));
            Assert.False(Component.IsHiddenEverywhere("Make_MeleeWeapon_Knife"));
            Draw();
            Assert.True(Shown("Make revolver"));
        }

        [Fact]
        public void J3_J14_SettingsScopeHidesOnlyOnThisBench()
        {
            // The settings dialog shows the quick-add toggle, and choosing the specific workbench
            // option changes the hide scope.
            Dialog_ModSettings dialog = HostFixture.Draw(new Dialog_ModSettings(host.ModOf<BelriRenExpansionMod>()));
            Assert.NotNull(GUIRecord.Find("BelriRenExpansion_SettingsShowQuickAddBillButton"));
            HostFixture.Click(dialog, "BelriRenExpansion_SettingsSpecificWorkbench");
            Assert.Equal(HideScope.SpecificWorkbench, BelriRenExpansionMod.Settings.HideScope);

            Open();
            ClickAt(InRow("Make knife", "BelriRenExpansion/HideRecipe"));
            Draw();
            Assert.False(Shown("Make knife"));
            // Under that scope the knife is hidden on this bench while the everywhere record stays
            // clear. A second bench with a fresh tab therefore still shows it.
            Assert.False(Component.IsHiddenEverywhere("Make_MeleeWeapon_Knife"));

            SpawnTable(new IntVec3(18, 0, 18));
            tab = new ITab_Bills();
            Open();
            Assert.True(Shown("Make knife"));
        }

        [Fact]
        public void J4_HiddenStateIsSavedWithTheBenchAndTheGame()
        {
            BelriRenExpansionMod.Settings.HideScope = HideScope.SpecificWorkbench;
            Open();
            ClickAt(InRow("Make knife", "BelriRenExpansion/HideRecipe"));
            // One recipe is hidden for this bench and one everywhere, so both saved keys should
            // appear.
            Component.SetHiddenEverywhere("Make_Gun_Revolver", true);

            string file = Path.Combine(HostLoader.SettingsDir, "part015-save.xml");
            Directory.CreateDirectory(HostLoader.SettingsDir);
            Scribe.saver.InitSaving(file, "save");
            table.ExposeData();
            Component.ExposeData();
            Scribe.saver.FinalizeSaving();
            string xml = File.ReadAllText(file);
            Assert.Contains("BelriRenExpansion_HiddenRecipes", xml);
            Assert.Contains("BelriRenExpansion_HiddenRecipesEverywhere", xml);

            // The everywhere entry is cleared before loading, so the assertion after loading can
            // pass only if the load restores it.
            Component.SetHiddenEverywhere("Make_Gun_Revolver", false);
            // The loaded state goes into a new bench, which SpawnTable also selects. The tab drawn
            // next therefore shows that bench's hidden knife.
            Building_WorkTable loaded = SpawnTable(new IntVec3(22, 0, 22));
            Scribe.loader.InitLoading(file);
            loaded.ExposeData();
            Component.ExposeData();
            Scribe.loader.FinalizeLoading();
            Assert.True(Component.IsHiddenEverywhere("Make_Gun_Revolver"));
            tab = new ITab_Bills();
            Open();
            Assert.False(Shown("Make knife"));
            Assert.True(Shown("Make parka"));
        }

        [Fact]
        public void J5_QuickAddQueuesABillAndKeepsTheSelection()
        {
            BelriRenExpansionMod.Settings.ShowQuickAddBillButton = true;
            Open();
            Click("Make knife");
            Draw();
            // Sounds are compared only from this count on, so earlier plays do not count.
            int played = SoundDef.Played.Count;
            ClickAt(InRow("Make revolver", "+"));
            // The plus in the revolver row adds exactly one revolver bill while the knife stays
            // the selected recipe.
            Assert.Equal("Make_Gun_Revolver", table.billStack.Bills.Single().recipe.defName);
            Assert.Equal("Make_MeleeWeapon_Knife", TabBillsDrawer.Selections.Single().SelectedRecipe.defName);
            Assert.Contains(SoundDefOf.Tick_High, SoundDef.Played.Skip(played));
        }

        [Fact]
        public void J6_SlashesMarkIngredientsTheMapLacks()
        {
            Settings.RecipeListMode = 1;
            try
            {
                Open();
                // List mode 1 draws a line across the knife row and across the plasteel ingredient
                // icon while the map holds no plasteel.
                Assert.Contains(GUIRecord.Frame, d => d.kind == "Line" && d.rect.y == GUIRecord.Find("Make knife").rect.y);
                Click("Make knife");
                Draw();
                Drawn icon = GUIRecord.Find("Things/Item/Resource/Plasteel");
                Assert.Contains(GUIRecord.Frame, d => d.kind == "Line" && d.rect == icon.rect);

                // Spawning 20 plasteel on the map removes both lines on the next frame.
                Thing plasteel = GenSpawn.Spawn(DefDatabase<ThingDef>.GetNamed("Plasteel"), new IntVec3(25, 0, 25), host.Map);
                plasteel.stackCount = 20;
                Draw();
                Assert.DoesNotContain(GUIRecord.Frame, d => d.kind == "Line" && d.rect.y == GUIRecord.Find("Make knife").rect.y);
                Assert.DoesNotContain(GUIRecord.Frame, d => d.kind == "Line" && d.rect == icon.rect);
            }
            finally { Settings.RecipeListMode = 0; }
        }

        [Fact]
        public void J7_RecipeOrderFollowsTheBenchUnlessSortingIsOff()
        {
            Open();
            float[] y = RowsOf("Make knife", "Make revolver", "Make parka");
            Assert.True(y[0] < y[1] && y[1] < y[2]);

            // With vanilla sorting off, the order becomes parka, knife, revolver.
            // shouldRefreshFilter is set so the change applies on the next Draw.
            BelriRenExpansionMod.Settings.MatchVanillaRecipeSorting = false;
            TabBillsDrawer.shouldRefreshFilter = true;
            Draw();
            y = RowsOf("Make knife", "Make revolver", "Make parka");
            Assert.True(y[2] < y[0] && y[0] < y[1]);
        }

        [Fact]
        public void J8_TopBarKeepsRoomForTheButtonsAndItsGearOpensBelriRenSettings()
        {
            Open();
            Click("Make knife");
            Draw();
            Drawn search = GUIRecord.Frame.First(d => d.kind == "TextField");
            // With a selection 014 keeps no room right of its search box; this mod's reserve applies anyway.
            float reserve = (float)typeof(BelriRenExpansionMod).Assembly.GetType("BelriRenExpansion.BelriRen.BelriRenTopBarLayout").GetMethod("GetSinglePanelSearchReserve").Invoke(null, null);
            Assert.True(reserve >= 110f + 56f);
            Assert.Equal(ITab_Bills_Constructor_Patch.leftPartWidth - reserve - 24f, search.rect.width);

            ClickAt(GUIRecord.Frame.Last(d => d.text == "BelriRen/Settings"));
            Assert.True(Find.WindowStack.IsOpen<Dialog_ModSettings>());
        }

        [Fact]
        public void J9_BillRowsCopyAndPasteSettingsAndSwitchTheBestMixMode()
        {
            RecipeDef knife = DefDatabase<RecipeDef>.GetNamed("Make_MeleeWeapon_Knife");
            // The source bill repeats 3 times, so its row reads 3x. The target keeps its default
            // and reads 1x.
            var source = (Bill_Production)knife.MakeNewBill();
            source.repeatCount = 3;
            var target = (Bill_Production)knife.MakeNewBill();
            table.billStack.AddBill(source);
            table.billStack.AddBill(target);
            Open();
            // The mix mode button sits left of the copy button. Clicking it moves the source bill
            // from DIS to DTR.
            Drawn mode = InRow("Make knife 3x", "BestMix/DIS");
            Assert.True(mode.rect.x < InRow("Make knife 3x", "UI/Buttons/Copy").rect.x);
            ClickAt(mode);
            Assert.Equal("DTR", BestMix.BMBillUtility.GetMode(source));

            Draw();
            // Copying from the 3x row and pasting onto the 1x row gives the target a repeat count
            // of 3.
            ClickAt(InRow("Make knife 3x", "UI/Buttons/Copy"));
            Draw();
            ClickAt(InRow("Make knife 1x", "UI/Buttons/Paste"));
            Assert.Equal(3, target.repeatCount);
        }

        [Fact]
        public void J10_CopyAllBenchButtonShowsThisModsTooltip()
        {
            Open();
            // This mod's tooltip key is shown, and the other key for the same button is not drawn.
            Assert.Contains(GUIRecord.Frame, d => d.kind == "Tip" && d.text == "BelriRenExpansion_CopyAllBillsTip");
            Assert.DoesNotContain(GUIRecord.Frame, d => d.text == "IW.CopyJustBillsTip");
        }

        [Fact]
        public void J10_LoadoutButtonAddsBillsForTheColonistsTagsOnce()
        {
            Pawn alice = host.Colonist("Alice");
            // Gives Alice a loadout component with one tag that requires a knife. Finally removes
            // it, so Alice is unchanged for other tests.
            var loadout = new Inventory.LoadoutComponent { parent = alice };
            var tag = new Inventory.Tag { name = "Fighter" };
            tag.requiredItems.Add(new Inventory.Item(DefDatabase<ThingDef>.GetNamed("MeleeWeapon_Knife"), new Inventory.Filter()));
            loadout.Loadout.tags.Add(tag);
            alice.AllComps.Add(loadout);
            try
            {
                Open();
                // The gizmo adds one per-tag bill, links it to the tag and posts a message. A
                // second click adds nothing.
                Click("Inventory/BillsGizmo");
                var bill = (Bill_Production)table.billStack.Bills.Single();
                Assert.Equal(Inventory.InvBillRepeatModeDefOf.W_PerTag, bill.repeatMode);
                Assert.Same(tag, Inventory.LoadoutManager.TagsForBills[bill]);
                Assert.True(Messages.Has("CompositableLoadouts.BillAddedFlavour(knife, Fighter)"));
                Draw();
                Click("Inventory/BillsGizmo");
                Assert.Single(table.billStack.Bills);
            }
            finally { alice.AllComps.Remove(loadout); }
        }

        /// <summary>
        /// Reads a non-public static Width by reflection: the side-by-side tab width with no recipe
        /// selected.
        /// </summary>
        private static float SideBySideWidth => (float)typeof(BelriRenExpansionMod).Assembly.GetType("BelriRenExpansion.BelriRen.SideBySideBillsTabDrawer").GetProperty("Width").GetValue(null);

        [Fact]
        public void J11_J12_SideBySideShowsRecipesBillsAndTheCloneTab()
        {
            // This must be set before the tab is created, since J13 shows the constructor sizes
            // the tab from it.
            BelriRenExpansionMod.Settings.SideBySideRecipes = true;
            // A second bench with a parka bill supplies the clone tab's entry. This bench gets a
            // revolver bill for the bills column.
            Building_WorkTable other = (Building_WorkTable)GenSpawn.Spawn(DefDatabase<ThingDef>.GetNamed("TableSmithing"), new IntVec3(30, 0, 30), host.Map);
            other.billStack.AddBill(DefDatabase<RecipeDef>.GetNamed("Make_Apparel_Parka").MakeNewBill());
            table.billStack.AddBill(DefDatabase<RecipeDef>.GetNamed("Make_Gun_Revolver").MakeNewBill());
            tab = new ITab_Bills();
            Open();
            Assert.Equal(SideBySideWidth, tab.Size.x);
            // Recipes are drawn left of x = 330 and bills right of it. Selecting a recipe then
            // widens the tab by 484 + 16.
            Assert.True(GUIRecord.Find("Make knife").rect.x < 330f);
            Assert.True(GUIRecord.Find("Make revolver 1x").rect.x > 330f);

            Click("Make knife");
            Draw();
            Assert.Equal(SideBySideWidth + 484f + 16f, tab.Size.x);

            Click("Mint.Clones");
            Draw();
            // The clone tab lists the other bench's bill, and clicking the bills tab label
            // switches back.
            Assert.NotNull(GUIRecord.Find("Clone: Make parka"));
            Click("Mint.Bills");
        }

        [Fact]
        public void J13_ConstructorHookSizesANewTabForTheSideBySideLayout()
        {
            BelriRenExpansionMod.Settings.SideBySideRecipes = true;
            tab = new ITab_Bills();
            // Only the constructor has run, with no draw, yet the tab already has the side-by-side
            // width.
            Assert.Equal(SideBySideWidth, tab.Size.x);
        }
    }
}
