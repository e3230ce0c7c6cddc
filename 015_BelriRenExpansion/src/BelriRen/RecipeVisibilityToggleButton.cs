/*
 * Draws the icon button in the bills tab that switches a work table between showing its hidden
 * recipes and its unhidden ones. The table is the single selected thing if that is a work table,
 * and otherwise the bills drawer's last selected table. When the table has no hidden recipes, no
 * button is drawn and the view mode is told that the hidden state changed.
 */
using BelriRenExpansion.Storage;
using BelriRen;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BelriRenExpansion.BelriRen;

internal static class RecipeVisibilityToggleButton {
    private const float ButtonSize = 24f;
    private const float ButtonRightOffset = 72f;
    private const float ButtonInset = 3f;
    private static readonly Color NormalIconColor = new Color32(117, 117, 122, 255);

    public static void Draw(Vector2 tabSize) {
        // The button is anchored 72 px from the tab's right edge at the top. For example, a 432 px
        // wide tab puts it at x = 360, 24 px square.
        Draw(new Rect(tabSize.x - ButtonRightOffset, 0f, ButtonSize, ButtonSize));
    }

    public static void Draw(Rect rect) {
        Building_WorkTable workTable = Find.Selector.SingleSelectedThing as Building_WorkTable ?? TabBillsDrawer.LastSelTable;

        if (!HiddenRecipeStore.AnyHidden(workTable)) {
            HiddenRecipeViewMode.HandleHiddenStateChanged(workTable);
            return;
        }

        bool showingHiddenRecipes = HiddenRecipeViewMode.ShowingHiddenRecipes(workTable);
        // Insetting by 3 px on each side leaves an 18 px clickable icon.
        Rect buttonRect = rect.ContractedBy(ButtonInset);
        // While hidden recipes are shown, the tip and icon offer going back to the unhidden list.
        // Otherwise they offer viewing the hidden ones.
        string tip = showingHiddenRecipes ? "BelriRenExpansion_ShowUnhiddenRecipes".Translate() : "BelriRenExpansion_ViewHiddenRecipes".Translate();
        Texture2D icon = showingHiddenRecipes ? BelriRenExpansionTextures.ShowRecipe : BelriRenExpansionTextures.HideRecipe;

        TooltipHandler.TipRegion(buttonRect, tip);

        Color oldColor = GUI.color;
        GUI.color = Mouse.IsOver(buttonRect) ? Color.white : NormalIconColor;
        GUI.DrawTexture(buttonRect, icon);
        GUI.color = oldColor;

        if (Widgets.ButtonInvisible(buttonRect)) {
            HiddenRecipeViewMode.Toggle(workTable);
            SoundDefOf.Tick_High.PlayOneShotOnCamera();
        }
    }
}
