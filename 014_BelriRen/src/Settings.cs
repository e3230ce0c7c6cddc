/*
 * Keeps the mod's options in static fields that the rest of the code reads without an instance,
 * and draws a three-tab settings page that edits those fields in place through checkboxes, radio
 * buttons and sliders. ExposeData saves and loads the same fields by key. DoWindowContents builds
 * three sample bars on its first call and draws them on the third tab as a preview against one
 * shared range. ToggleMod flips the master switch and raises a flag on TabBillsDrawer so that
 * drawer sees the change.
 */
using System.Collections.Generic;
using UnityEngine;
using RimWorld;
using Verse;
using Verse.Sound;
using HarmonyLib;

namespace BelriRen
{   
    public class Settings: ModSettings
    {
        public static bool EnabledMod = true;
        /// <summary>
        /// Takes 0, 1 or 2, set by the three radio buttons in the first tab: default, compact or
        /// categorized recipe list.
        /// </summary>
        public static int RecipeListMode = 1;
        public static bool PreviewRecipeIngredients = true;

        public static bool CompareBarsWithColors = true;
        public static bool CompareWhenSelectMaterial = true;
        public static bool GlowingYellowHintEnabled = true;
        public static bool UseSpecialSymbolToFilterByCategory = true;
        public static bool UseNonLinearBars = true;
        public static bool ShowUsableWithShieldsInfo = true;
        public static bool EnableScrollUpWhenBillAdded = true;
        public static bool EnableClassicSuspendButton = false;
        public static bool ReplaceInfinityTextToSymbol = true;
        /// <summary>
        /// Edited by a slider limited to 400–900 and rounded to a whole number on every frame.
        /// </summary>
        public static float TabHeight = 480f;
        /// <summary>
        /// Edited by a slider limited to 0–200 and rounded like TabHeight.
        /// </summary>
        public static float ListingExtraWidth = 0f;
        public static bool ShowFlatDamageForRanged = false;
        public static bool ShowFlatDamageForMelee = true;
        public static bool ShowStoppingPower = false;

        public static bool EnableAutoNaming = false;
        public static bool ShowBarTicks = true;

        public static bool ExtraWideQueue = true;
        public static bool ColorlessMode = false;

        /// <summary>
        /// One range shared by the three sample bars: 3.5, 74 and 146 fall near its low end, its
        /// middle and its high end.
        /// </summary>
        public static FloatRange FloatRangeForTest = new FloatRange(3f, 160f);
        /// <summary>
        /// Stays null until the first DoWindowContents call creates the sample bars. These are
        /// instance fields and are not saved.
        /// </summary>
        public StatRecordBar BarForTest1;
        public StatRecordBar BarForTest2;
        public StatRecordBar BarForTest3;

        /// <summary>
        /// Passed to each sample bar's Draw call in the third tab.
        /// </summary>
        public RecipeSelection selectionForTest1 = new RecipeSelection();


        public static void ToggleMod()
        {
            EnabledMod = !EnabledMod;
            // Only this path sets the refresh flag. Changing EnabledMod through the settings
            // checkbox does not touch it.
            TabBillsDrawer.shouldRefreshFilter = true;
        }
        /// <summary>
        /// Always true. It is neither drawn on the page nor saved, so it cannot be switched off.
        /// </summary>
        public static bool ShowDPS 
        { 
            get 
            { 
                return true;
            } 
        }

        public static bool ShowFlatDamageForMech
        {
            get
            {
                return true;
            }
        }

        public void DoWindowContents(Rect inRect)
        {
            // Builds the bars on first use, because Assets colours are read here rather than when
            // the class is constructed.
            if (BarForTest1 == null)
            {
                BarForTest1 = new StatRecordBar(StatRequestWorker.StatCategoryEnum.None, "Small value", 3.5f, null, Assets.ColorAndIconStatDamage, FloatRangeForTest, "Small value");
                BarForTest2 = new StatRecordBar(StatRequestWorker.StatCategoryEnum.None, "Medium value", 74, null, Assets.ColorAndIconStatDamage, FloatRangeForTest, "Medium value");
                BarForTest3 = new StatRecordBar(StatRequestWorker.StatCategoryEnum.None, "Big value", 146, null, Assets.ColorAndIconStatDamage, FloatRangeForTest, "Big value");
            }

            // Shrinks the area by 8 pixels on each side, then moves the top down 40 pixels to make
            // room for the tab strip drawn against this rect.
            inRect = inRect.ContractedBy(8f);
            inRect.yMin += 40f;

            // The tab list is rebuilt on every frame. Each click lambda sets currentTab, and the
            // selected flag reads that value, so the new tab is drawn on the next frame.
            List<TabRecord> tabs = new List<TabRecord>
            {
                new TabRecord("SettingsCommonTab".Translate(), () => currentTab = 0, currentTab == 0),
                new TabRecord("SettingsItemTab".Translate(), () => currentTab = 1, currentTab == 1),
                new TabRecord("SettingsExperimentalTab".Translate(), () => currentTab = 2, currentTab == 2)
            };

            TabDrawer.DrawTabs(inRect, tabs, 200f);

            // The listing starts a further 32 pixels down so its controls sit below the tab strip.
            Rect rect = inRect;
            rect.yMin += 32f;
            Listing_Standard listing = new Listing_Standard();
            listing.ColumnWidth = rect.width;
            listing.Begin(rect);
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.UpperLeft;

            switch (currentTab)
            {
                case 0:
                    listing.CheckboxLabeled("BelriRenEnabledMod".Translate(), ref EnabledMod);                    
                    listing.Gap();

                    // RadioButton returns true when clicked. The matching mode is then written,
                    // and the next frame marks that button as selected.
                    if (listing.RadioButton("DefaultRecipeList".Translate(), RecipeListMode == 0))
                    {
                        RecipeListMode = 0;
                    }
                    if (listing.RadioButton("CompactRecipeList".Translate(), RecipeListMode == 1))
                    {
                        RecipeListMode = 1;
                    }
                    if (listing.RadioButton("CategorizedRecipeList".Translate(), RecipeListMode == 2))
                    {
                        RecipeListMode = 2;
                    }
                    // Ingredient preview applies only to the compact and categorized lists, so it
                    // is hidden in default mode.
                    if (RecipeListMode != 0)
                    {
                        listing.CheckboxLabeled("PreviewRecipeIngredients".Translate(), ref PreviewRecipeIngredients);
                    }

                    listing.Gap(10f);

                    listing.CheckboxLabeled("AddDetailsButtonToBillQueue".Translate(), ref ExtraWideQueue);

                    // The current value is passed into the label text, and the slider result is
                    // rounded. For example, dragging to 73.4 stores 73.
                    ListingExtraWidth = Mathf.Round(listing.SliderLabeled("BillTabListingExtraWidth".Translate(ListingExtraWidth), ListingExtraWidth, 0f, 200f, 0.5f));
                    TabHeight = Mathf.Round(listing.SliderLabeled("BillTabHeight".Translate(TabHeight), TabHeight, 400f, 900f, 0.5f));

                    listing.CheckboxLabeled("EnableScrollUpWhenBillAdded".Translate(), ref EnableScrollUpWhenBillAdded);
                    listing.CheckboxLabeled("EnableClassicSuspendButton".Translate(), ref EnableClassicSuspendButton);
                    listing.CheckboxLabeled("CompareBarsWithColors".Translate(), ref CompareBarsWithColors);
                    listing.CheckboxLabeled("CompareWhenSelectMaterial".Translate(), ref CompareWhenSelectMaterial);
                    listing.CheckboxLabeled("GlowingYellowHintEnabled".Translate(), ref GlowingYellowHintEnabled);

                    listing.Gap(10f);
                    
                    // The label receives the three coloured symbols joined as "(a/b/c)".
                    listing.CheckboxLabeled("UseSpecialSymbolToFilterByCategory".Translate(
                                "(" + FilterMappingHelper.CategorySymbolColored +
                                "/" + FilterMappingHelper.ApparelSymbolColored +
                                "/" + FilterMappingHelper.ModSymbolColored + ")")
                        , ref UseSpecialSymbolToFilterByCategory);
                    break;
                case 1:
                    listing.CheckboxLabeled("ShowFlatDamageForRanged".Translate(), ref ShowFlatDamageForRanged);
                    listing.CheckboxLabeled("ShowFlatDamageForMelee".Translate(), ref ShowFlatDamageForMelee);
                    listing.CheckboxLabeled("ShowStatInfoUniversal".Translate("StoppingPowerShort".Translate()), ref ShowStoppingPower);
                    // The shield option is drawn only when ModIntegration.VEFActive is set. Its
                    // value is saved either way.
                    if(ModIntegration.VEFActive)
                    {
                        listing.CheckboxLabeled("ShowStatInfoUniversal".Translate("VanillaFactionsExpanded.UsableWithShield".Translate()), ref ShowUsableWithShieldsInfo);                    
                    }
                    break;
                case 2:
                    listing.CheckboxLabeled("EnableColorlessMode".Translate(), ref ColorlessMode);
                    listing.CheckboxLabeled("EnableAutoBillNaming".Translate(), ref EnableAutoNaming);
                    listing.CheckboxLabeled("ReplaceInfinityTextToSymbol".Translate(), ref ReplaceInfinityTextToSymbol);
                    listing.CheckboxLabeled("ShowBarTicks".Translate(), ref ShowBarTicks);
                    listing.CheckboxLabeled("UseNonLinearBars".Translate(), ref UseNonLinearBars);

                    // Paints a blue strip 94 pixels tall, starting 6 pixels below the listing's
                    // current height, behind the sample bars. The colour is reset to white so
                    // later drawing is not tinted.
                    GUI.color = Assets.ColorBGBlue;
                    GUI.DrawTexture(new Rect(rect.x, listing.CurHeight + 6, rect.width, 94), BaseContent.WhiteTex);
                    GUI.color = Color.white;
                    listing.Gap();
                    // Starts at 0 and is handed by ref to all three Draw calls in turn.
                    float statY = 0f;                    
                    
                    // All three bars get the same rect and share the same statY by ref, so anything
                    // a Draw call writes to statY carries into the next call. The 18-pixel cut
                    // leaves a margin on the right.
                    BarForTest1.Draw(selectionForTest1, new Rect(rect.x, listing.CurHeight, rect.width - 18, Assets.BarHeight), ref statY);
                    BarForTest2.Draw(selectionForTest1, new Rect(rect.x, listing.CurHeight, rect.width - 18, Assets.BarHeight), ref statY);
                    BarForTest3.Draw(selectionForTest1, new Rect(rect.x, listing.CurHeight, rect.width - 18, Assets.BarHeight), ref statY);
                    GUI.color = Color.white;
                    // The bars are drawn outside the listing's own layout, so this gap advances
                    // the listing past them.
                    listing.Gap(80);
                    break;
            }

            listing.End();
        }

        /// <summary>
        /// Not saved, and defaults to 0, so a new Settings instance opens on the first tab.
        /// </summary>
        int currentTab;

        /// <summary>
        /// Runs for both saving and loading. Each static field is passed by ref, so loading
        /// overwrites it in place, and the third argument is used when the key is absent. The
        /// string keys must not change, or values already saved will no longer load. ShowDPS,
        /// ShowFlatDamageForMech, currentTab and the sample bar fields are not written.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref EnabledMod, "EnabledMod", true);
            // The fallback here is 0, while the field's initializer is 1, so a file with no saved
            // mode loads the default list.
            Scribe_Values.Look(ref RecipeListMode, "RecipeListMode", 0);
            Scribe_Values.Look(ref CompareBarsWithColors, "CompareBarsWithColors", true);
            Scribe_Values.Look(ref CompareWhenSelectMaterial, "CompareWhenSelectMaterial", true);
            Scribe_Values.Look(ref GlowingYellowHintEnabled, "GlowingYellowHintEnabled", true);
            Scribe_Values.Look(ref UseSpecialSymbolToFilterByCategory, "UseSpecialSymbolToFilterByCategory", true);
            Scribe_Values.Look(ref UseNonLinearBars, "UseNonLinearBars", true);
            Scribe_Values.Look(ref ShowFlatDamageForRanged, "ShowFlatDamageForRanged", false);
            Scribe_Values.Look(ref ShowFlatDamageForMelee, "ShowFlatDamageForMelee", true);

            Scribe_Values.Look(ref TabHeight, "TabHeight", 480f);
            Scribe_Values.Look(ref ListingExtraWidth, "ListingExtraWidth", 0);

            Scribe_Values.Look(ref ExtraWideQueue, "ExtraWideQueue", true);

            Scribe_Values.Look(ref ShowStoppingPower, "ShowStoppingPower", false);
            Scribe_Values.Look(ref ShowUsableWithShieldsInfo, "ShowUsableWithShieldsInfo", true);

            Scribe_Values.Look(ref EnableScrollUpWhenBillAdded, "EnableScrollUpWhenBillAdded", true);
            Scribe_Values.Look(ref EnableClassicSuspendButton, "EnableClassicSuspendButton", false);
            Scribe_Values.Look(ref ShowBarTicks, "ShowBarTicks", true);
            Scribe_Values.Look(ref ReplaceInfinityTextToSymbol, "ReplaceInfinityTextToSymbol", true);
            Scribe_Values.Look(ref EnableAutoNaming, "EnableAutoNaming", false);

            // ColorlessMode and PreviewRecipeIngredients are saved under their own keys, like
            // every option above.
            Scribe_Values.Look(ref ColorlessMode, "ColorlessMode", false);
            Scribe_Values.Look(ref PreviewRecipeIngredients, "PreviewRecipeIngredients", true);
        }
    }
}
