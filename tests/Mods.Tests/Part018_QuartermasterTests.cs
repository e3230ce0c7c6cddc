/*
 * Builds a small catalog of apparel, weapons, stuff, a bench, research and recipes, then drives
 * the Quartermaster tab through the host's recorded GUI. QmContent registers its defs once, in a
 * static constructor. Each test instance spawns a player bench plus 100 plate and 50 cloth near
 * the map centre. Dispose closes Quartermaster windows, destroys the spawned things, and resets
 * the evaluator group, cap, presets, exclusions, pins and selection. Tests click or type at
 * controls found by their text, redraw, then read back labels, rows, messages, bills, policies and
 * saved settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartermaster;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace Mods.Tests
{
    /// <summary>Apparel, weapons, stuff, a bench, research and recipes for the Quartermaster tab to scan.</summary>
    internal static class QmContent
    {
        /// <summary>
        /// Registered in the static constructor below. Bench is the only workbench any recipe
        /// lists, and Plate and Cloth are the only stuffs.
        /// </summary>
        public static readonly ThingDef Bench, Plate, Cloth, Helmet, PowerHelmet, Vest, Cuirass, Pants, Belt, KidHat, Exosuit, Sword, Rifle, Grenade, Minigun;
        /// <summary>
        /// Custom stat carried only by the belt's equipped offsets; J2 expects it under the Other
        /// group and in ArmorEvaluator.OtherStats.
        /// </summary>
        public static readonly StatDef Luck;

        /// <summary>Outside mods' heavy-weapon extension, found by its type name alone.</summary>
        public class HeavyWeapon : DefModExtension { public bool isHeavy = true; }

        /// <summary>
        /// Research states decide what counts as unlocked. Items tied to Smithing are available,
        /// items tied to Advanced are not, and null research gives no recipeMaker at all.
        /// </summary>
        static QmContent()
        {
            // Smithing is finished and Advanced is not. The power helmet depends on Advanced,
            // which is why J4 tags it research and J5 leaves it out even under Best possible.
            var smithing = new ResearchProjectDef { defName = "QM_Smithing", finished = true };
            var advanced = new ResearchProjectDef { defName = "QM_Advanced", finished = false };
            Luck = new StatDef { defName = "QM_Luck", label = "luck", defaultBaseValue = 0f };
            // Added to the stat database so Luck is found among all stats, not only through the
            // belt's modifier.
            DefDatabase<StatDef>.Add(Luck);
            Bench = Add(new ThingDef { defName = "QM_Bench", label = "QM bench", category = ThingCategory.Building, thingClass = typeof(Building_WorkTable) });
            // Plate is the only Metallic stuff and the cost material of most items. Its market
            // value of 5 is the 5.0 shown in J13's materials list.
            Plate = Add(Stuff("QM_Plate", "QM plate", "Metallic", 1f, 5f));
            Cloth = Add(Stuff("QM_Cloth", "QM cloth", "Fabric", 0.5f, 2f));
            // The helmet has no cost list, only 10 units of Metallic stuff. With 100 plate
            // spawned, J7 expects ×10 (100 / 10) and the plate helmet.
            Helmet = Apparel("QM_Helmet", "QM helmet", new[] { "FullHead" }, "Overhead", 0.8f, smithing);
            Helmet.stuffCategories = new List<StuffCategoryDef> { DefDatabase<StuffCategoryDef>.GetNamed("Metallic") };
            Helmet.costStuffCount = 10;
            // Cheap to make but locked behind the unfinished Advanced research.
            PowerHelmet = Apparel("QM_PowerHelmet", "QM power helmet", new[] { "FullHead" }, "Overhead", 1.5f, advanced, Cost(Plate, 5));
            Vest = Apparel("QM_Vest", "QM vest", new[] { "Torso", "Shoulders" }, "Middle", 1.0f, smithing, Cost(Plate, 20));
            // Needs 500 plate while only 100 is spawned, so it is missing materials in the normal
            // view. It still appears under Best possible, which ignores stock.
            Cuirass = Apparel("QM_Cuirass", "QM cuirass", new[] { "Torso" }, "Shell", 1.2f, null, Cost(Plate, 500));
            // No cost list, just 5 Fabric stuff. Cloth is the only Fabric, so the set gets cloth
            // pants, the ones J14 biocodes.
            Pants = Apparel("QM_Pants", "QM pants", new[] { "Legs" }, "OnSkin", 0.2f, null);
            Pants.stuffCategories = new List<StuffCategoryDef> { DefDatabase<StuffCategoryDef>.GetNamed("Fabric") };
            Pants.costStuffCount = 5;
            // Zero sharp armor; its offsets are what place it in Mobility (MoveSpeed), the melee
            // presets and the Other group (Luck).
            Belt = Apparel("QM_Belt", "QM belt", new[] { "Torso" }, "Belt", 0f, null, Cost(Cloth, 5));
            Belt.equippedStatOffsets = new List<StatModifier> { Mod("MoveSpeed", 0.5f), Mod("MeleeDodgeChance", 0.1f), Mod("WorkSpeedGlobal", 0.2f), new StatModifier { stat = Luck, value = 1f } };
            KidHat = Apparel("QM_KidHat", "QM kid hat", new[] { "UpperHead" }, "Overhead", 0.5f, null);
            // Restricted to children; J1 and J4 expect it absent, even with Show unavailable.
            KidHat.apparel.developmentalStageFilter = DevelopmentalStage.Child;
            // Carries only the ExosuitFrame tag and a Torso group, with no layer, stats or recipe.
            // J12 finds it through the Oversized (class/tag) suggestion.
            Exosuit = Add(new ThingDef { defName = "QM_Exosuit", label = "QM exosuit", category = ThingCategory.Item, thingClass = typeof(Apparel),
                apparel = new ApparelProperties { tags = new List<string> { "ExosuitFrame" }, bodyPartGroups = new List<BodyPartGroupDef> { DefDatabase<BodyPartGroupDef>.GetNamed("Torso") } } });
            // Shared projectile for the rifle, grenade and minigun.
            var bullet = Add(new ThingDef { defName = "QM_Bullet", label = "QM bullet", category = ThingCategory.Projectile, projectile = new ProjectileProperties { damageAmountBase = 10 } });
            Sword = Weapon("QM_Sword", "QM sword", smithing, null);
            // One tool of power 20 and cooldown 2, which J3 shows as DPS 10.00 (20 / 2).
            Sword.tools = new List<Tool> { new Tool { label = "blade", power = 20f, cooldownTime = 2f } };
            Sword.stuffCategories = new List<StuffCategoryDef> { DefDatabase<StuffCategoryDef>.GetNamed("Metallic") };
            Sword.costStuffCount = 50;
            // Finished research and a cost of 30 plate, which the 100 spawned covers; J3 labels it
            // Ranged weapon.
            Rifle = Weapon("QM_Rifle", "QM rifle", smithing, new VerbProperties { defaultProjectile = bullet, range = 30f, warmupTime = 1f, burstShotCount = 3, ticksBetweenBurstShots = 10 }, Cost(Plate, 30));
            Rifle.statBases.Add(Mod("RangedWeapon_Cooldown", 1.5f));
            // No research and an explicit Verb_LaunchProjectile verb class; J3 and the ranged
            // check expect it labelled Throwing weapon.
            Grenade = Weapon("QM_Grenade", "QM grenade", null, new VerbProperties { verbClass = typeof(Verb_LaunchProjectile), defaultProjectile = bullet, range = 12f, warmupTime = 1f }, Cost(Plate, 5));
            // No recipe, no comps and no research, only the HeavyWeapon extension. J12's Heavy
            // weapons suggestion stages it while leaving the rifle alone.
            Minigun = Add(new ThingDef { defName = "QM_Minigun", label = "QM minigun", category = ThingCategory.Item, statBases = new List<StatModifier>(),
                verbs = new List<VerbProperties> { new VerbProperties { defaultProjectile = bullet, range = 30f } }, modExtensions = new List<DefModExtension> { new HeavyWeapon() } });
            // One recipe per craftable def, each at the bench. The exosuit, minigun and stuffs get
            // none.
            foreach (ThingDef d in new[] { Helmet, PowerHelmet, Vest, Cuirass, Pants, Belt, KidHat, Sword, Rifle, Grenade })
                DefDatabase<RecipeDef>.Add(new RecipeDef { defName = "QM_Make_" + d.defName, label = "make " + d.label,
                    products = new List<ThingDefCountClass> { new ThingDefCountClass(d, 1) }, recipeUsers = new List<ThingDef> { Bench } });
        }

        /// <summary>
        /// Registers the def and returns it, so the builders below can be chained inside field
        /// assignments.
        /// </summary>
        static ThingDef Add(ThingDef d) { DefDatabase<ThingDef>.Add(d); return d; }
        /// <summary>
        /// Looks up the stat by name, so every named stat must already exist in the host's stat
        /// database.
        /// </summary>
        static StatModifier Mod(string stat, float v) => new StatModifier { stat = DefDatabase<StatDef>.GetNamed(stat), value = v };
        static List<ThingDefCountClass> Cost(ThingDef d, int n) => new List<ThingDefCountClass> { new ThingDefCountClass(d, n) };

        /// <summary>
        /// The armor factor scales sharp, blunt and heat equally; value becomes the stuff's
        /// MarketValue.
        /// </summary>
        static ThingDef Stuff(string name, string label, string category, float armorFactor, float value) => new ThingDef
        {
            defName = name, label = label, category = ThingCategory.Item, stackLimit = 500,
            statBases = new List<StatModifier> { Mod("MarketValue", value) },
            stuffProps = new StuffProperties
            {
                categories = new List<StuffCategoryDef> { DefDatabase<StuffCategoryDef>.GetNamed(category) },
                statFactors = new List<StatModifier> { Mod("ArmorRating_Sharp", armorFactor), Mod("ArmorRating_Blunt", armorFactor), Mod("ArmorRating_Heat", armorFactor) },
            },
        };

        /// <summary>
        /// Blunt and heat armor are derived from sharp as half and a quarter; for example, the
        /// helmet's 0.8 gives 0.4 and 0.2, and its sharp shows as 80% in J1. Forbiddable and
        /// biocodable comps let J14 mark items as forbidden or biocoded.
        /// </summary>
        static ThingDef Apparel(string name, string label, string[] groups, string layer, float sharp, ResearchProjectDef research, List<ThingDefCountClass> cost = null) => Add(new ThingDef
        {
            defName = name, label = label, category = ThingCategory.Item, thingClass = typeof(Apparel), costList = cost,
            comps = new List<CompProperties> { new CompProperties(typeof(CompForbiddable)), new CompProperties(typeof(CompBiocodable)) },
            apparel = new ApparelProperties
            {
                bodyPartGroups = groups.Select(g => DefDatabase<BodyPartGroupDef>.GetNamed(g)).ToList(),
                layers = new List<ApparelLayerDef> { DefDatabase<ApparelLayerDef>.GetNamed(layer) },
            },
            statBases = new List<StatModifier> { Mod("ArmorRating_Sharp", sharp), Mod("ArmorRating_Blunt", sharp / 2f), Mod("ArmorRating_Heat", sharp / 4f), Mod("MarketValue", 30f) },
            recipeMaker = research == null ? null : new RecipeMakerProperties { researchPrerequisite = research },
        });

        /// <summary>
        /// Weapons get no armor stats. The verb is optional, so the sword is melee-only through its
        /// tools.
        /// </summary>
        static ThingDef Weapon(string name, string label, ResearchProjectDef research, VerbProperties verb, List<ThingDefCountClass> cost = null) => Add(new ThingDef
        {
            defName = name, label = label, category = ThingCategory.Item, costList = cost,
            comps = new List<CompProperties> { new CompProperties(typeof(CompForbiddable)) },
            statBases = new List<StatModifier> { Mod("MarketValue", 50f) },
            verbs = verb == null ? null : new List<VerbProperties> { verb },
            recipeMaker = research == null ? null : new RecipeMakerProperties { researchPrerequisite = research },
        });
    }

    /// <summary>
    /// Each test gets a fresh instance, so the constructor's spawns and Dispose's cleanup wrap
    /// every test.
    /// </summary>
    [Collection("Host")]
    public class Part018_QuartermasterTests : IDisposable
    {
        private readonly HostFixture host;
        /// <summary>
        /// Everything made through Spawn, destroyed in Dispose. Its count also offsets each new
        /// spawn's position.
        /// </summary>
        private readonly List<Thing> spawned = new List<Thing>();
        private readonly Building_WorkTable bench;

        public Part018_QuartermasterTests(HostFixture host)
        {
            this.host = host;
            // Set to the player faction; J7's Craft click places its bill on this bench.
            bench = (Building_WorkTable)Spawn(QmContent.Bench);
            bench.SetFaction(Faction.OfPlayer);
            // This stock is what the normal view checks materials against: enough for the helmet's
            // 10 and the vest's 20 plate, but not the cuirass's 500.
            Spawn(QmContent.Plate).stackCount = 100;
            Spawn(QmContent.Cloth).stackCount = 50;
        }

        public void Dispose()
        {
            // Closes every window from the Quartermaster namespace, including dialogs a test
            // opened. ToList copies first, because closing changes the window list.
            foreach (Window w in Find.WindowStack.Windows.Where(w => w.GetType().Namespace == "Quartermaster").ToList()) w.Close();
            foreach (Thing t in spawned) t.Destroy();
            // Resets the static state tests change: first group, cap 2 (shown as 200), each preset
            // slider at 0.5, all exclusions, pins, and the selection.
            ArmorEvaluator.SelectGroup(ArmorEvaluator.Groups[0]);
            ArmorEvaluator.ArmorCap = 2f;
            ArmorEvaluator.Presets.ForEach(p => p.Slider = 0.5f);
            ExclusionManager.ClearAll();
            EnforcementManager.ClearAll();
            MaterialExclusionManager.ClearAll();
            Find.Selector.ClearSelection();
        }

        private Thing Spawn(ThingDef def, ThingDef stuff = null)
        {
            // Each spawn sits one cell further along x from centre + (3, 0, 3), so no two spawns
            // share a cell.
            Thing t = GenSpawn.Spawn(ThingMaker.MakeThing(def, stuff), host.Map.Center + new IntVec3(3 + spawned.Count, 0, 3), host.Map);
            spawned.Add(t);
            return t;
        }

        /// <summary>
        /// Single requires exactly one main button that opens MainTabWindow_BestArmor.
        /// </summary>
        private static MainButtonDef ButtonDef => DefDatabase<MainButtonDef>.AllDefs.Single(d => d.tabWindowClass == typeof(MainTabWindow_BestArmor));

        /// <summary>Opens a new tab window as the main button makes it, and draws it.</summary>
        private static MainTabWindow_BestArmor OpenTab() => HostFixture.Draw((MainTabWindow_BestArmor)Activator.CreateInstance(ButtonDef.tabWindowClass));

        /// <summary>
        /// Texts of every label in the last recorded frame.
        /// </summary>
        private static List<string> Labels() => GUIRecord.Frame.Where(d => d.kind == "Label" && d.text != null).Select(d => d.text).ToList();
        /// <summary>
        /// Takes the last-drawn label with exactly this text.
        /// </summary>
        private static Drawn LastLabel(string text) => GUIRecord.Frame.Last(d => d.kind == "Label" && d.text == text);
        /// <summary>The control with this text drawn on the same row as the drawn label.</summary>
        private static Drawn InRow(Drawn row, string text) =>
            GUIRecord.Frame.Last(d => d != row && d.text == text && d.rect.y <= row.rect.center.y && d.rect.yMax >= row.rect.center.y);
        /// <summary>
        /// Collects every drawn text in the row, the label itself included.
        /// </summary>
        private static List<string> TextsInRow(Drawn row) =>
            GUIRecord.Frame.Where(d => d.text != null && d.rect.y <= row.rect.center.y && d.rect.yMax >= row.rect.center.y).Select(d => d.text).ToList();

        /// <summary>Clicks a drawn control, then draws the window again to show the result.</summary>
        private static void ClickThenRedraw(Window w, Drawn control)
        {
            // The click is recorded at the control's centre, the window handles it in WindowOnGUI,
            // and a fresh draw refreshes the frame later lookups read.
            GUIRecord.ClickAt(control.rect.center);
            w.WindowOnGUI();
            HostFixture.Draw(w);
        }
        private static void ClickThenRedraw(Window w, string text)
        {
            // Same sequence, but HostFixture.Click finds the control by its text.
            HostFixture.Click(w, text);
            HostFixture.Draw(w);
        }
        private static void Type(Window w, Drawn field, string text)
        {
            // Typed text reaches the field only when the window handles the event; the redraw then
            // shows the result.
            GUIRecord.TypeInto(field, text);
            w.WindowOnGUI();
            HostFixture.Draw(w);
        }

        [Fact]
        public void J1_TabShowsStandardBestSetWithSummary()
        {
            PartReport report = HostLoader.ReportFor("018");
            Assert.Contains("QuartermasterMod", report.modClasses);
            Assert.False(report.Failed);

            // Opens through the button's own TabWindow. The stock makes helmet, vest and pants the
            // standard set. The cuirass lacks plate, the power helmet lacks research, the kid hat
            // is child-only, and the belt has no armor.
            MainTabWindow_BestArmor tab = HostFixture.Draw((MainTabWindow_BestArmor)ButtonDef.TabWindow);
            List<string> labels = Labels();
            Assert.Contains("Quartermaster", labels);
            foreach (string s in new[] { "HEAD", "BODY", "LEGS", "ACCESSORIES", "COMBINED SET STATS", "ARMOR PER BODY PART" }) Assert.Contains(s, labels);
            foreach (string s in new[] { "QM helmet", "QM vest", "QM pants" }) Assert.Contains(s, labels);
            foreach (string s in new[] { "QM cuirass", "QM power helmet", "QM kid hat", "QM belt" }) Assert.DoesNotContain(s, labels);
            List<string> helmetRow = TextsInRow(LastLabel("QM helmet"));
            Assert.Contains("Head [Outer]", helmetRow);
            Assert.Contains("QM plate", helmetRow);
            // 80% is the helmet's 0.8 sharp rating.
            Assert.Contains("80%", helmetRow);
            Assert.Contains("Craft", helmetRow);
            tab.Close();
        }

        [Fact]
        public void J2_StatGroupsListBestItemsPerStatAndOtherStats()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            // Mobility swaps the combined-set section for per-stat lists, where the belt shows up.
            ClickThenRedraw(tab, "Mobility");
            List<string> labels = Labels();
            Assert.Contains("MOVESPEED", labels);
            Assert.Contains("BONUS", labels);
            Assert.Contains("QM belt", labels);
            Assert.DoesNotContain("COMBINED SET STATS", labels);

            ClickThenRedraw(tab, "Other");
            Assert.Contains("LUCK", Labels());
            Assert.Contains(QmContent.Luck, ArmorEvaluator.OtherStats);

            // No item carries a Social stat, so the empty-state hint appears.
            ClickThenRedraw(tab, "Social");
            Assert.Contains("No craftable items with Social stats.\nEnable \"Show unavailable\" to see items you haven't unlocked yet.", Labels());
        }

        [Fact]
        public void J3_PresetsAddWeaponsAndFollowTheSlider()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            ClickThenRedraw(tab, "Melee Agile");
            List<string> labels = Labels();
            Assert.Contains("WEAPON", labels);
            // Presets start at slider 0.5, shown as an even split.
            Assert.Contains("50% armor  /  50% bonuses", labels);
            Assert.Contains("QM belt", labels);
            List<string> swordRow = TextsInRow(LastLabel("QM sword"));
            Assert.Contains("Melee weapon", swordRow);
            Assert.Contains("DPS 10.00", swordRow);

            Drawn slider = GUIRecord.Frame.Last(d => d.kind == "Slider");
            // Clicking 80% along the slider's width sets 0.8, shown as 20% armor / 80% bonuses.
            GUIRecord.ClickAt(new Vector2(slider.rect.x + slider.rect.width * 0.8f, slider.rect.center.y));
            tab.WindowOnGUI();
            HostFixture.Draw(tab);
            Assert.Contains("20% armor  /  80% bonuses", Labels());

            ClickThenRedraw(tab, "Ranged Heavy");
            Assert.Contains("Ranged weapon", TextsInRow(LastLabel("QM rifle")));
            Assert.Contains("Throwing weapon", TextsInRow(LastLabel("QM grenade")));

            // Standard has no weapon section.
            ClickThenRedraw(tab, "Standard");
            Assert.DoesNotContain("WEAPON", Labels());
        }

        [Fact]
        public void J4_ShowUnavailableListsEveryItemWithWhatIsMissing()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            // Show unavailable lists locked and unaffordable items with the reason in their row.
            // It still hides the kid hat and drops the combined-stats section.
            ClickThenRedraw(tab, "Show unavailable");
            List<string> labels = Labels();
            Assert.Contains("research", TextsInRow(LastLabel("QM power helmet")));
            Assert.Contains("materials", TextsInRow(LastLabel("QM cuirass")));
            // The vest is affordable and researched, so it keeps its Craft button.
            Assert.Contains("Craft", TextsInRow(LastLabel("QM vest")));
            Assert.DoesNotContain("QM kid hat", labels);
            Assert.DoesNotContain("COMBINED SET STATS", labels);
        }

        [Fact]
        public void J5_BestPossibleIgnoresStockButNeedsResearch()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            // The cuirass is hidden while stock counts. Best possible ignores its 500-plate cost
            // but not the power helmet's missing research.
            Assert.DoesNotContain("QM cuirass", Labels());
            ClickThenRedraw(tab, "Best possible");
            List<string> labels = Labels();
            Assert.Contains("QM cuirass", labels);
            Assert.Contains("Craft", TextsInRow(LastLabel("QM cuirass")));
            Assert.DoesNotContain("QM power helmet", labels);
        }

        [Fact]
        public void J6_MaxArmorFieldSetsTheCapAndIgnoresBadInput()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            // No cap tip while the cap is at its default of 2, which the field shows as 200.
            Assert.DoesNotContain(GUIRecord.Frame, d => d.kind == "Tip" && d.text.StartsWith("Head (at cap"));
            Drawn field = GUIRecord.Frame.Single(d => d.kind == "TextField" && d.text == "200");
            // The field takes a percent, so typing 50 sets the cap to 0.5.
            Type(tab, field, "50");
            Assert.Equal(0.5f, ArmorEvaluator.ArmorCap);
            Assert.Contains(GUIRecord.Frame, d => d.kind == "Tip" && d.text.StartsWith("Head (at cap: 50%)"));

            // A non-number, zero and 2001 each leave the cap unchanged at 0.5.
            foreach (string bad in new[] { "abc", "0", "2001" })
            {
                Type(tab, GUIRecord.Frame.Single(d => d.kind == "TextField"), bad);
                Assert.Equal(0.5f, ArmorEvaluator.ArmorCap);
            }
        }

        [Fact]
        public void J7_CraftAddsOneOffBillAtTheBenchWithTheChosenStuff()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            Drawn helmet = LastLabel("QM helmet");
            // How many the stock allows: 100 plate / 10 per helmet = ×10.
            Assert.Contains("×" + 100 / QmContent.Helmet.costStuffCount, TextsInRow(helmet));
            ClickThenRedraw(tab, InRow(helmet, "Craft"));
            Bill_Production bill = Assert.IsType<Bill_Production>(Assert.Single(bench.billStack.Bills));
            Assert.Equal(QmContent.Helmet, bill.recipe.ProducedThingDef);
            // One-off order: repeat count 1 in RepeatCount mode.
            Assert.Equal(1, bill.repeatCount);
            Assert.Equal(BillRepeatModeDefOf.RepeatCount, bill.repeatMode);
            // The ingredient filter allows the stuff chosen in the row, here plate.
            Assert.True(bill.ingredientFilter.Allows(QmContent.Plate));
            Message msg = Messages.Shown.Last();
            Assert.Equal("Crafting order added: QM helmet (QM plate) at QM bench.", msg.text);
            Assert.Equal(MessageTypeDefOf.PositiveEvent, msg.def);

            // With the only bench gone, Craft shows a rejection instead of adding a bill.
            bench.Destroy();
            ClickThenRedraw(tab, InRow(LastLabel("QM vest"), "Craft"));
            Assert.Equal("Could not find an available workbench for this recipe.", Messages.Shown.Last().text);
            Assert.Equal(MessageTypeDefOf.RejectInput, Messages.Shown.Last().def);
        }

        [Fact]
        public void J8_FocusSelectsTheItemOrItsWearer()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            // Spawned after the tab opened, so Refresh must run before the vest appears.
            Thing vest = Spawn(QmContent.Vest);
            Pawn alice = host.Colonist("Alice");
            Apparel worn = (Apparel)ThingMaker.MakeThing(QmContent.Helmet, QmContent.Plate);
            // Removed in finally, because Dispose only destroys things made through Spawn.
            alice.apparel.Wear(worn);
            try
            {
                ClickThenRedraw(tab, "Refresh");
                ClickThenRedraw(tab, InRow(LastLabel("QM vest"), "Focus"));
                Assert.Equal(new object[] { vest }, Find.Selector.SelectedObjects);

                Find.Selector.Select(alice);
                // With Alice selected, her worn helmet joins the list tagged worn. Focus then
                // selects its wearer instead of the item.
                ClickThenRedraw(tab, "Include selected pawn's gear");
                Drawn wornRow = LastLabel("QM helmet");
                Assert.Contains("worn", TextsInRow(wornRow));
                ClickThenRedraw(tab, InRow(wornRow, "Focus"));
                Assert.Equal(new object[] { alice }, Find.Selector.SelectedObjects);
            }
            finally { alice.apparel.WornApparel.Remove(worn); }
        }

        [Fact]
        public void J9_HideAsksThenExcludesAndShiftClickSkipsTheQuestion()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            // A plain click on ✕ asks first; nothing is excluded until Confirm.
            ClickThenRedraw(tab, InRow(LastLabel("QM pants"), "✕"));
            Dialog_MessageBox box = Find.WindowStack.WindowOfType<Dialog_MessageBox>();
            Assert.StartsWith("Hide QM pants from Quartermaster's recommendations?", box.text);
            Assert.False(ExclusionManager.IsExcluded(QmContent.Pants));
            HostFixture.Click(HostFixture.Draw(box), "Confirm");
            Assert.True(ExclusionManager.IsExcluded(QmContent.Pants));
            Assert.Equal("QM pants hidden from Quartermaster. Restore it from the Exclusions menu.", Messages.Shown.Last().text);
            HostFixture.Draw(tab);
            Assert.DoesNotContain("QM pants", Labels());
            Assert.Contains("Exclusions (1)", GUIRecord.Frame.Select(d => d.text));

            // Counted before the shift-click, so the equality below shows no confirmation box was
            // added.
            int boxes = Find.WindowStack.Windows.Count;
            GUIRecord.ClickAt(InRow(LastLabel("QM vest"), "✕").rect.center);
            // Shift is set after the click is queued and before the tab handles the event.
            Event.current.modifiers = EventModifiers.Shift;
            tab.WindowOnGUI();
            Assert.True(ExclusionManager.IsExcluded(QmContent.Vest));
            Assert.Equal(boxes, Find.WindowStack.Windows.Count);
        }

        [Fact]
        public void J10_CreatePolicyAllowsOnlyTheSetWithAUniqueName()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            // Two clicks on the same set give Standard, then Standard 2, since names must be
            // unique.
            ClickThenRedraw(tab, "Create policy");
            ClickThenRedraw(tab, "Create policy");
            List<ApparelPolicy> made = Current.Game.outfitDatabase.AllOutfits.Where(o => o.label.StartsWith("Quartermaster Standard")).ToList();
            // Only the last two matching labels are compared.
            Assert.Equal(new[] { "Quartermaster Standard", "Quartermaster Standard 2" }, made.Select(o => o.label).TakeLast(2));
            ThingFilter filter = made.Last().filter;
            Assert.True(filter.Allows(QmContent.Helmet) && filter.Allows(QmContent.Vest) && filter.Allows(QmContent.Pants));
            // The filter allows only the three set items, not the cuirass.
            Assert.False(filter.Allows(QmContent.Cuirass));
            Assert.StartsWith("Created apparel policy \"Quartermaster Standard 2\" allowing 3 item(s).", Messages.Shown.Last().text);
            // Removes the created policies, which Dispose does not touch.
            Current.Game.outfitDatabase.AllOutfits.RemoveAll(made.Contains);
        }

        [Fact]
        public void J11_PinnedItemIsForcedIntoTheSetAndTaggedEnforced()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            // Opens the picker for the HEAD slot from that row's button.
            ClickThenRedraw(tab, InRow(LastLabel("HEAD"), "+ Set item"));
            Dialog_SetItemPicker picker = HostFixture.Draw(Find.WindowStack.WindowOfType<Dialog_SetItemPicker>());
            Assert.Contains("Pin items: Head", Labels());
            Assert.Contains("QM power helmet", Labels());
            // The picker also lists locked items, flagged needs research, and lets them be pinned.
            Assert.Contains("needs research", Labels());
            ClickThenRedraw(picker, "QM power helmet");
            Assert.True(EnforcementManager.IsEnforced(QmContent.PowerHelmet));
            Assert.Contains("1 pinned", Labels());

            ClickThenRedraw(picker, "Pinned only");
            Assert.DoesNotContain("QM helmet", Labels());
            // A search nothing matches shows the empty-filter message.
            Type(picker, GUIRecord.Frame.Single(d => d.kind == "TextField"), "nothing like it");
            Assert.Contains("No items match the current filter.", Labels());

            HostFixture.Click(picker, "Done");
            Assert.False(picker.IsOpen);
            HostFixture.Draw(tab);
            List<string> labels = Labels();
            // The pinned power helmet takes the head slot despite its missing research, and the
            // plain helmet leaves the set.
            Assert.Contains("enforced", TextsInRow(LastLabel("QM power helmet")));
            Assert.DoesNotContain("QM helmet", labels);

            ClickThenRedraw(tab, InRow(LastLabel("HEAD"), "+ Set item"));
            picker = HostFixture.Draw(Find.WindowStack.WindowOfType<Dialog_SetItemPicker>());
            // Clearing head pins leaves none at all, since the power helmet was the only pin.
            HostFixture.Click(picker, "Clear Head pins");
            Assert.Equal(0, EnforcementManager.Count);
        }

        [Fact]
        public void J12_ExclusionManagerStagesSearchesSuggestsAndExcludesGear()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            ClickThenRedraw(tab, "Exclusions");
            Dialog_ExclusionManager dlg = HostFixture.Draw(Find.WindowStack.WindowOfType<Dialog_ExclusionManager>());

            // The lower-case search qm s matches QM sword but not QM rifle.
            Type(dlg, GUIRecord.Frame.Single(d => d.kind == "TextField"), "qm s");
            Assert.Contains("QM sword", Labels());
            Assert.DoesNotContain("QM rifle", Labels());
            // Clicking a result stages it; Add exclusions (n) applies the n staged items.
            ClickThenRedraw(dlg, "QM sword");
            ClickThenRedraw(dlg, "Add exclusions (1)");
            Assert.True(ExclusionManager.IsExcluded(QmContent.Sword));
            Assert.Contains("Excluded: 1 item(s)", Labels());

            // Clicking an excluded item stages it for removal instead.
            ClickThenRedraw(dlg, "QM sword");
            ClickThenRedraw(dlg, "Remove exclusions (1)");
            Assert.False(ExclusionManager.IsExcluded(QmContent.Sword));

            // Clears the search so suggestions cover every item.
            Type(dlg, GUIRecord.Frame.Single(d => d.kind == "TextField"), "");
            // Heavy weapons stages items that carry the HeavyWeapon extension: the minigun, not
            // the rifle.
            ClickThenRedraw(dlg, "Heavy weapons");
            ClickThenRedraw(dlg, "Add exclusions");
            Assert.True(ExclusionManager.IsExcluded(QmContent.Minigun));
            Assert.False(ExclusionManager.IsExcluded(QmContent.Rifle));
            // Unstages the heavy suggestion before looking at the oversized one.
            ClickThenRedraw(dlg, "Heavy weapons");
            ClickThenRedraw(dlg, "Oversized (class/tag)");
            Assert.Contains("tag: ExosuitFrame", Labels());

            ClickThenRedraw(dlg, "By Type");
            Assert.Contains(Labels(), l => l.StartsWith("Body  ("));
            // Only the minigun is still excluded, so the button reads Clear all (1).
            ClickThenRedraw(dlg, "Clear all (1)");
            Assert.Equal(0, ExclusionManager.Count);
            dlg.Close();
        }

        [Fact]
        public void J13_MaterialExclusionsGroupByCategoryAndDropStuffFromTheSet()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            Assert.Contains("QM plate", TextsInRow(LastLabel("QM helmet")));
            ClickThenRedraw(tab, "Exclusions");
            Dialog_ExclusionManager dlg = HostFixture.Draw(Find.WindowStack.WindowOfType<Dialog_ExclusionManager>());
            ClickThenRedraw(dlg, "Materials");
            // Materials are grouped by stuff category: plate under Metals, cloth under Fabric.
            Assert.Contains(Labels(), l => l.StartsWith("Metals  ("));
            Assert.Contains(Labels(), l => l.StartsWith("Fabric  ("));
            // 5.0 is plate's market value.
            Assert.Contains("5.0", TextsInRow(LastLabel("QM plate")));
            Type(dlg, GUIRecord.Frame.Single(d => d.kind == "TextField"), "qm pl");
            Assert.DoesNotContain("QM cloth", Labels());
            ClickThenRedraw(dlg, "QM plate");
            ClickThenRedraw(dlg, "Add exclusions (1)");
            Assert.True(MaterialExclusionManager.IsExcluded(QmContent.Plate));
            dlg.Close();

            HostFixture.Draw(tab);
            // With plate excluded, no metallic stuff remains for the helmet, so it leaves the set.
            Assert.DoesNotContain("QM helmet", Labels());
        }

        [Fact]
        public void J14_OnTheMapShowsOwnedSetWithTagsAndSnapshots()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            Thing vest = Spawn(QmContent.Vest);
            // A forbidden vest keeps its Focus button; a helmet worn by a corpse and biocoded
            // pants are listed without one.
            vest.TryGetComp<CompForbiddable>().Forbidden = true;
            Apparel tainted = (Apparel)Spawn(QmContent.Helmet, QmContent.Plate);
            tainted.wornByCorpseInt = true;
            Thing biocoded = Spawn(QmContent.Pants, QmContent.Cloth);
            biocoded.TryGetComp<CompBiocodable>().biocoded = true;
            ClickThenRedraw(tab, "Refresh");
            Assert.Contains("ON THE MAP", Labels());
            Assert.Contains("forbidden", TextsInRow(LastLabel("QM vest")));
            Assert.Contains("Focus", TextsInRow(LastLabel("QM vest")));
            Assert.DoesNotContain("Focus", TextsInRow(LastLabel("QM helmet")));
            Assert.DoesNotContain("Focus", TextsInRow(LastLabel("QM pants")));

            // Show tainted tags the corpse-worn helmet as tainted.
            ClickThenRedraw(tab, "Show tainted");
            Assert.Contains("tainted", TextsInRow(LastLabel("QM helmet")));

            // A plain draw does not rebuild the on-map list; Refresh list picks up the new
            // cuirass.
            Spawn(QmContent.Cuirass);
            HostFixture.Draw(tab);
            Assert.DoesNotContain("QM cuirass", Labels());
            ClickThenRedraw(tab, "Refresh list");
            Assert.Contains("Focus", TextsInRow(LastLabel("QM cuirass")));
        }

        [Fact]
        public void RangedPresetShowsBestOwnedThrownWeapon()
        {
            // Both weapons are owned. The grenade label appears twice, and the later row carries
            // Focus and the Throwing weapon tag.
            Spawn(QmContent.Grenade);
            Spawn(QmContent.Rifle);
            MainTabWindow_BestArmor tab = OpenTab();
            ClickThenRedraw(tab, "Ranged Heavy");
            List<Drawn> grenades = GUIRecord.Frame.Where(d => d.kind == "Label" && d.text == "QM grenade").ToList();
            Assert.Equal(2, grenades.Count);
            Assert.Contains("Focus", TextsInRow(grenades.Last()));
            Assert.Contains("Throwing weapon", TextsInRow(grenades.Last()));
            Assert.Contains("Focus", TextsInRow(LastLabel("QM rifle")));
        }

        [Fact]
        public void J15_WindowLockResetMinimumSizeAndSavedRect()
        {
            // Null means no saved rect, so the tab opens at its default docked rect.
            QuartermasterMod.Settings.WindowRect = null;
            MainTabWindow_BestArmor tab = OpenTab();
            Rect docked = tab.windowRect;
            ClickThenRedraw(tab, "Lock");
            Assert.True(QuartermasterMod.Settings.windowLocked);
            // Locking turns off both dragging and resizing.
            Assert.False(tab.draggable || tab.resizeable);
            ClickThenRedraw(tab, "Lock");
            Assert.False(QuartermasterMod.Settings.windowLocked);
            Assert.True(tab.draggable);

            tab.windowRect = new Rect(10f, 20f, 400f, 300f);
            HostFixture.Draw(tab);
            // A 400×300 rect is grown to the 880×500 minimum on the next draw.
            Assert.Equal(new Rect(10f, 20f, 880f, 500f), tab.windowRect);
            HostFixture.Draw(tab);
            ClickThenRedraw(tab, "Reset window");
            Assert.Equal(docked, tab.windowRect);
            // Reset restores the docked rect and drops the saved one.
            Assert.False(QuartermasterMod.Settings.hasWindowRect);

            // A rect past the right edge is saved unchanged on close. On reopen it is pulled back
            // so x = screen width − 900.
            tab.windowRect = new Rect(5000f, 30f, 900f, 600f);
            tab.Close();
            Assert.Equal(new Rect(5000f, 30f, 900f, 600f), QuartermasterMod.Settings.WindowRect);
            MainTabWindow_BestArmor reopened = OpenTab();
            Assert.Equal(new Rect(UI.screenWidth - 900f, 30f, 900f, 600f), reopened.windowRect);
            QuartermasterMod.Settings.WindowRect = null;
        }

        [Fact]
        public void J16_ExclusionsPinsRectAndLockPersistInTheSettingsFile()
        {
            ExclusionManager.Exclude(QmContent.Sword.defName);
            MaterialExclusionManager.SetExcluded(new[] { QmContent.Cloth.defName }, true);
            EnforcementManager.SetEnforced(QmContent.Vest.defName, true);
            QuartermasterMod.Settings.windowLocked = true;
            QuartermasterMod.Settings.WindowRect = new Rect(1f, 2f, 900f, 700f);
            // Save writes the settings file; reading it back by mod folder and class name checks
            // that each field survived.
            QuartermasterMod.Save();

            QuartermasterSettings read = LoadedModManager.ReadModSettings<QuartermasterSettings>("018_Quartermaster", nameof(QuartermasterMod));
            Assert.Equal(new[] { "QM_Sword" }, read.excludedDefNames);
            Assert.Equal(new[] { "QM_Cloth" }, read.excludedMaterialDefNames);
            Assert.Equal(new[] { "QM_Vest" }, read.enforcedDefNames);
            Assert.True(read.windowLocked);
            Assert.Equal(new Rect(1f, 2f, 900f, 700f), read.WindowRect);
            // Restores the shared window settings, which Dispose does not reset.
            QuartermasterMod.Settings.windowLocked = false;
            QuartermasterMod.Settings.WindowRect = null;
        }

        [Fact]
        public void BestPossibleSetFollowsTheGroupItWasBuiltFor()
        {
            MainTabWindow_BestArmor tab = OpenTab();
            ClickThenRedraw(tab, "Mobility");
            ClickThenRedraw(tab, "Best possible");
            // After building Best possible under Mobility, switching to Armor must show the armor
            // set, with the cuirass and without the belt.
            ClickThenRedraw(tab, "Armor");
            List<string> labels = Labels();
            Assert.Contains("QM cuirass", labels);
            Assert.DoesNotContain("QM belt", labels);
        }

        [Fact]
        public void PinnedItemJoinsTheSetWithoutMaterialsUnlessPinsAreOff()
        {
            // The pinned cuirass lacks materials yet joins the set; enforce: false ignores pins
            // and leaves it out.
            EnforcementManager.SetEnforced(QmContent.Cuirass.defName, true);
            var all = ArmorEvaluator.GetAllArmorRecommendations(host.Map);
            Assert.Contains(ArmorEvaluator.GetBestArmorSet(all), r => r.ArmorDef == QmContent.Cuirass);
            Assert.DoesNotContain(ArmorEvaluator.GetBestArmorSet(all, enforce: false), r => r.ArmorDef == QmContent.Cuirass);
        }
    }
}
