/*
 * Registers the mod, loads its settings into the static Settings field and draws the settings
 * window. Most options are checkboxes bound straight to the settings fields. The sorting checkbox
 * and the hide-scope radio buttons also refresh the recipe views when used, because they change
 * which recipes show or the order they appear in.
 */
using Verse;
using UnityEngine;
using BelriRenExpansion.BelriRen;
using BelriRenExpansion.Storage;

namespace BelriRenExpansion;
public class BelriRenExpansionMod : Mod
{
    private const string SettingsCategoryLabel = "BelriRen - Expansion";
    /// <summary>
    /// Assigned once in the constructor and read from elsewhere; HiddenRecipeStore falls back to
    /// the everywhere scope while it is still null.
    /// </summary>
    public static BelriRenExpansionSettings Settings;

    public BelriRenExpansionMod(ModContentPack content) : base(content)
    {
        Settings = this.GetSettings<BelriRenExpansionSettings>();
    }

    public override string SettingsCategory()
    {
        return SettingsCategoryLabel;
    }

    public override void DoSettingsWindowContents(Rect inRect)
    {
        Listing_Standard listing = new Listing_Standard();
        listing.Begin(inRect);

        listing.CheckboxLabeled(
            "BelriRenExpansion_SettingsSideBySideRecipes".Translate(),
            ref Settings.SideBySideRecipes);

        listing.CheckboxLabeled(
            "BelriRenExpansion_SettingsShowDubsMintMenusClonesTab".Translate(),
            ref Settings.ShowDubsMintMenusClonesTab);

        DrawRefreshableCheckbox(
            listing,
            "BelriRenExpansion_SettingsMatchVanillaRecipeSorting".Translate(),
            ref Settings.MatchVanillaRecipeSorting);

        listing.CheckboxLabeled(
            "BelriRenExpansion_SettingsShowQuickAddBillButton".Translate(),
            ref Settings.ShowQuickAddBillButton);

        listing.CheckboxLabeled(
            "BelriRenExpansion_SettingsShowHideRecipeButton".Translate(),
            ref Settings.ShowHideRecipeButton);

        listing.CheckboxLabeled(
            "BelriRenExpansion_SettingsShowMissingIngredientSlashes".Translate(),
            ref Settings.ShowMissingIngredientSlashes);

        listing.GapLine();
        listing.Label("BelriRenExpansion_SettingsHideScope".Translate());
        DrawScopeOption(listing, HideScope.SpecificWorkbench, "BelriRenExpansion_SettingsSpecificWorkbench".Translate());
        DrawScopeOption(listing, HideScope.WorkbenchType, "BelriRenExpansion_SettingsWorkbenchType".Translate());
        DrawScopeOption(listing, HideScope.Everywhere, "BelriRenExpansion_SettingsEverywhere".Translate());

        listing.End();
    }

    private static void DrawScopeOption(Listing_Standard listing, HideScope scope, string label)
    {
        // RadioButton returns true on a click, so any click, even on the option already chosen,
        // stores the scope and triggers a refresh.
        if (!listing.RadioButton(label, Settings.HideScope == scope))
        {
            return;
        }

        Settings.HideScope = scope;
        HiddenRecipeStore.RefreshBelriRen();
    }

    private static void DrawRefreshableCheckbox(Listing_Standard listing, string label, ref bool value)
    {
        // Compares the value before and after drawing, so the recipe caches are invalidated only
        // when the box actually flips.
        bool oldValue = value;
        listing.CheckboxLabeled(label, ref value);
        if (value == oldValue)
        {
            return;
        }

        SideBySideBillsTabDrawer.InvalidateAvailableRecipes();
        HiddenRecipeStore.RefreshBelriRen();
    }
}
