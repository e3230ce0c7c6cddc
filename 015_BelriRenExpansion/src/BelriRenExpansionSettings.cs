/*
 * Holds the mod's options and saves them under fixed keys. Each Look default matches the field
 * initializer, so a key missing from the file keeps the same default.
 */
using Verse;

namespace BelriRenExpansion;

public class BelriRenExpansionSettings : ModSettings
{
    public HideScope HideScope = HideScope.Everywhere;
    public bool SideBySideRecipes = true;
    public bool ShowDubsMintMenusClonesTab = true;
    public bool MatchVanillaRecipeSorting = true;
    public bool ShowQuickAddBillButton = false;
    public bool ShowHideRecipeButton = true;
    public bool ShowMissingIngredientSlashes = true;

    public override void ExposeData()
    {
        // The this. prefix marks the field, which shares its name with the HideScope enum.
        Scribe_Values.Look(ref this.HideScope, "hideScope", HideScope.Everywhere);
        Scribe_Values.Look(ref SideBySideRecipes, "sideBySideRecipes", defaultValue: true);
        Scribe_Values.Look(ref ShowDubsMintMenusClonesTab, "showDubsMintMenusClonesTab", defaultValue: true);
        Scribe_Values.Look(ref MatchVanillaRecipeSorting, "matchVanillaRecipeSorting", defaultValue: true);
        Scribe_Values.Look(ref ShowQuickAddBillButton, "showQuickAddBillButton", defaultValue: false);
        Scribe_Values.Look(ref ShowHideRecipeButton, "showHideRecipeButton", defaultValue: true);
        // The stored key differs from the field name; changing the key would lose values that were
        // saved under it.
        Scribe_Values.Look(ref ShowMissingIngredientSlashes, "outlineMissingIngredientIcons", defaultValue: true);
    }
}
