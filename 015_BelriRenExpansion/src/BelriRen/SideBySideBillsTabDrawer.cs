/*
 * Draws the bills tab as two columns, the recipe list and the bill queue, under one top bar, with
 * BelriRen's detail columns to their right. Draw is the entry point for each repaint. It resets
 * state when the selected table changes, then draws the top bar, the recipe column, the bill
 * column (or the clone tabs that can replace it) and BelriRen's right part. The recipe list is
 * cached in two static stages: the table's sorted recipes, and that list after hidden-recipe
 * filtering. Setting a stage to null makes the next draw rebuild it. The search text is applied on
 * every draw.
 */
using System.Collections.Generic;
using BelriRen;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BelriRenExpansion.BelriRen;

/// <summary>
/// The side-by-side layout of the bills tab: the recipe list and the bill queue in two columns under
/// one top bar, with BelriRen's detail columns to their right.
/// </summary>
internal static class SideBySideBillsTabDrawer
{
    /// <summary>
    /// Each column is drawn 4 pixels narrower than its width, which leaves a gap between and after
    /// the columns.
    /// </summary>
    public const float RecipeColumnWidth = 330f;
    public const float BillColumnWidth = 330f;
    private const float TopBarHeight = 28f;
    private const float RecipeRowHeight = 32f;
    private const float BillRowHeight = 28f;
    private const float BillButtonSize = 24f;
    private const float ToggleSize = 24f;

    private static readonly Texture2D ModOnTexture = ContentFinder<Texture2D>.Get("BelriRen/Checkbox_Checked", false);

    /// <summary>
    /// Both caches are static and shared by every bills tab; Draw rebuilds them when the selected
    /// table changes.
    /// </summary>
    private static List<RecipeHolder> availableRecipes;
    private static List<RecipeHolder> visibleRecipes;
    /// <summary>
    /// Kept across table changes, so a search stays active when another table is selected.
    /// </summary>
    private static string searchText = string.Empty;
    private static Vector2 recipeScroll;
    private static Vector2 billScroll;

    /// <summary>
    /// Defaults to the side-by-side layout while the mod's settings are not yet loaded.
    /// </summary>
    public static bool Enabled => BelriRenExpansionMod.Settings?.SideBySideRecipes ?? true;

    /// <summary>
    /// Width of the two columns with the tab's margins, without detail columns.
    /// </summary>
    public static float Width => RecipeColumnWidth + BillColumnWidth + ITab_Bills_Constructor_Patch.offsetsPartWidth;

    /// <summary>
    /// Rebuilds the table's recipes (and their order) on the next draw.
    /// </summary>
    public static void InvalidateAvailableRecipes()
    {
        // Both stages are cleared because the visible list is derived from the available one.
        availableRecipes = null;
        visibleRecipes = null;
    }

    /// <summary>
    /// Filters the recipes again (hidden state or scope changed) on the next draw.
    /// </summary>
    public static void InvalidateRecipeList()
    {
        visibleRecipes = null;
    }

    /// <summary>
    /// Draws the whole tab and returns its width.
    /// </summary>
    public static float Draw(ITab_Bills tab, Building_WorkTable table, float height)
    {
        // Selections belong to the previous table, so they are cleared along with the recipe
        // caches.
        if (TabBillsDrawer.LastSelTable != table)
        {
            TabBillsDrawer.LastSelTable = table;
            TabBillsDrawer.Selections.Clear();
            InvalidateAvailableRecipes();
        }

        // A one-shot flag, set for example when a bill is deleted; it is cleared once the caches
        // are invalidated.
        if (TabBillsDrawer.shouldRefreshFilter)
        {
            InvalidateAvailableRecipes();
            TabBillsDrawer.shouldRefreshFilter = false;
        }

        int selectionCount = TabBillsDrawer.Selections.Count;
        // The tab grows by one detail column per selection, plus 16 pixels once there is any. With
        // two selections it is Width + 2 × rightPartWidth + 16; with none it is exactly Width.
        float width = Width + ITab_Bills_Constructor_Patch.rightPartWidth * selectionCount + (selectionCount > 0 ? 16f : 0f);
        Rect mainRect = new Rect(0f, 0f, width, height).ContractedBy(4f);

        // The top bar gets the columns' size without the detail columns, so its right-aligned
        // buttons stay above the two columns.
        DrawTopBar(tab, table, mainRect, new Vector2(Width, height));

        float top = mainRect.y + TopBarHeight;
        DrawRecipes(new Rect(mainRect.x, top, RecipeColumnWidth - 4f, mainRect.yMax - top), table);

        Rect billRect = new Rect(mainRect.x + RecipeColumnWidth, top, BillColumnWidth - 4f, mainRect.yMax - top);
        // The clone tab strip takes its height from the top of the bill column.
        if (DubsMintMenusBillClones.Available)
        {
            DubsMintMenusBillClones.DrawTabs(new Rect(billRect.x, billRect.y, billRect.width, DubsMintMenusBillClones.TabStripHeight));
            billRect.yMin += DubsMintMenusBillClones.TabStripHeight;
        }

        // The normal queue is drawn when the clone tab is inactive, or when drawing the clones
        // reports false.
        if (!DubsMintMenusBillClones.CloneTabActive || !DubsMintMenusBillClones.TryDrawClones(billRect, table))
        {
            DrawBills(billRect, table);
        }

        TabBillsDrawer.DoAnimations();
        // The detail area starts where the bill column ends, and its width is everything the
        // selections added beyond Width.
        TabBillsDrawer.DrawRightPart(new Rect(billRect.xMax, mainRect.y, width - Width, mainRect.height), table);
        return width;
    }

    private static void DrawTopBar(ITab_Bills tab, Building_WorkTable table, Rect mainRect, Vector2 columnsSize)
    {
        Rect searchRect = new Rect(mainRect.x, mainRect.y, RecipeColumnWidth - 8f, 24f);
        // The clone tab keeps its own search text, so switching tabs does not overwrite the recipe
        // search.
        if (DubsMintMenusBillClones.CloneTabActive)
        {
            DubsMintMenusBillClones.SearchText = Widgets.TextField(searchRect, DubsMintMenusBillClones.SearchText);
        }
        else
        {
            searchText = Widgets.TextField(searchRect, searchText);
        }

        float y = mainRect.y + 3f;
        // nextX is the position after any workbench buttons, so the auto-bill button follows them.
        BetterWorkbenchesWorkbenchButtons.DrawIfActive(table, mainRect.x + RecipeColumnWidth, y, out float nextX);
        CompositableLoadoutsAutoBillButton.Draw(table, nextX, y);

        RecipeVisibilityToggleButton.Draw(columnsSize);
        BelriRenSettingsButton.Draw(columnsSize);

        // BelriRen's own on/off switch, in the last slot of the top bar.
        Rect toggleRect = new Rect(columnsSize.x - ToggleSize, 0f, ToggleSize, ToggleSize);
        TooltipHandler.TipRegion(toggleRect, "BelriRenEnabledMod".Translate());
        if (Widgets.ButtonImage(toggleRect.ContractedBy(3f), ModOnTexture))
        {
            global::BelriRen.Settings.ToggleMod();
            // Re-running BelriRen's constructor patch and restoring its saved size puts the tab
            // back to the size it had before this layout.
            ITab_Bills_Constructor_Patch.Prefix(tab);
            ITab_Bills_FillTab_Patch.fieldSize.SetValue(tab, ITab_Bills_Constructor_Patch.sizeRectOld);
            SoundDefOf.Tick_High.PlayOneShotOnCamera();
        }
    }

    private static void DrawRecipes(Rect rect, Building_WorkTable table)
    {
        // A rebuilt recipe list is sorted once, and its filtered copy is forced to rebuild as
        // well.
        if (availableRecipes == null)
        {
            availableRecipes = Utils.GetAvailableRecipes(table);
            RecipeListDisplayOrder.SortInitialRecipeList(availableRecipes);
            visibleRecipes = null;
        }

        if (visibleRecipes == null)
        {
            List<RecipeHolder> recipes = availableRecipes;
            // The hidden-recipe filter takes the list by reference and may replace it, so its
            // result is cached as a separate list.
            RecipeFilteringPatch.Prefix(ref recipes);
            visibleRecipes = recipes;
        }

        List<RecipeHolder> shown = TabBillsDrawer.FilterRecipes(visibleRecipes, searchText);
        // 16 pixels are left for the scrollbar; the content is one 32-pixel row per shown recipe.
        Rect viewRect = new Rect(0f, 0f, rect.width - 16f, shown.Count * RecipeRowHeight);
        Widgets.BeginScrollView(rect, ref recipeScroll, viewRect);
        for (int i = 0; i < shown.Count; i++)
        {
            DrawRecipeRow(new Rect(0f, i * RecipeRowHeight, viewRect.width, RecipeRowHeight), shown[i]);
        }

        Widgets.EndScrollView();
    }

    private static void DrawRecipeRow(Rect rowRect, RecipeHolder holder)
    {
        // The row's buttons take their clicks before the row itself.
        RecipeRowQuickAddButton.HandleClick(rowRect, holder, false);
        // These calls must come before the invisible row button, or the same click would also
        // select the recipe.
        RecipeRowHideButton.HandleClick(rowRect, holder);

        // A row counts as selected only when a selection picked this exact recipe with the same
        // style.
        bool selected = TabBillsDrawer.Selections.Exists(s => s.SelectedExaclyRecipe && s.SelectedRecipe == holder.recipe && s.style == holder.style);
        if (selected)
        {
            Widgets.DrawHighlightSelected(rowRect);
        }
        else
        {
            Widgets.DrawHighlightIfMouseover(rowRect);
        }

        Rect contentRect = rowRect;
        RecipeRowQuickAddButton.ReserveSpace(ref contentRect);
        // 32 pixels are kept free on the right for the hide button.
        if (RecipeRowHideButton.Enabled)
        {
            contentRect.xMax -= 32f;
        }

        // The icon is a square inset by 4 pixels; with 32-pixel rows it is 24 pixels wide.
        Rect iconRect = new Rect(contentRect.x + 4f, contentRect.y + 4f, contentRect.height - 8f, contentRect.height - 8f);
        if (holder.recipe.ProducedThingDef != null)
        {
            Widgets.ThingIcon(iconRect, holder.recipe.ProducedThingDef);
        }

        Rect labelRect = new Rect(iconRect.xMax + 8f, contentRect.y, contentRect.xMax - iconRect.xMax - 8f, contentRect.height);
        // The global text anchor is saved and restored so later labels keep their own alignment.
        TextAnchor anchor = Text.Anchor;
        Text.Anchor = TextAnchor.MiddleLeft;
        Widgets.Label(labelRect, holder.label);
        Text.Anchor = anchor;

        // The buttons are drawn after the label so they appear on top of it.
        RecipeRowQuickAddButton.Draw(rowRect, holder, false);
        RecipeRowHideButton.Draw(rowRect, holder);

        if (Widgets.ButtonInvisible(contentRect))
        {
            TabBillsDrawer.SelectRecipe(holder.recipe, holder.style);
            SoundDefOf.Click.PlayOneShotOnCamera();
        }
    }

    private static void DrawBills(Rect rect, Building_WorkTable table)
    {
        List<Bill> bills = table.billStack.Bills;
        Rect viewRect = new Rect(0f, 0f, rect.width - 16f, bills.Count * BillRowHeight);
        Widgets.BeginScrollView(rect, ref billScroll, viewRect);
        for (int i = 0; i < bills.Count; i++)
        {
            // Deleting a bill changes the list being looped over, so the remaining rows are
            // skipped for this frame.
            if (DrawBillRow(new Rect(0f, i * BillRowHeight, viewRect.width, BillRowHeight), bills[i], table))
            {
                break;
            }
        }

        Widgets.EndScrollView();
    }

    /// <summary>
    /// One queue row; true when the bill was deleted.
    /// </summary>
    private static bool DrawBillRow(Rect rowRect, Bill bill, Building_WorkTable table)
    {
        if (TabBillsDrawer.Selections.Exists(s => s.SelectedBill == bill))
        {
            Widgets.DrawHighlightSelected(rowRect);
        }

        if (Mouse.IsOver(rowRect))
        {
            // BelriRen's FillTab prefix reads this value on the next draw and then clears it.
            ITab_Bills_FillTab_Patch.HoveredBill = bill;
        }

        Color baseColor = bill.suspended ? Color.gray : Color.white;
        float deleteX = rowRect.xMax - BillButtonSize;
        float y = rowRect.y + 2f;
        Rect labelRect = new Rect(rowRect.x + 4f, rowRect.y, deleteX - rowRect.x - 8f, rowRect.height);
        GUI.color = baseColor;
        // Bills that repeat a set count show that count, for example "Make meal 5x".
        Widgets.Label(labelRect, bill is Bill_Production production && production.repeatMode == BillRepeatModeDefOf.RepeatCount ? $"{bill.LabelCap} {production.repeatCount}x" : bill.LabelCap);
        GUI.color = Color.white;

        if (Widgets.ButtonText(new Rect(deleteX, y, BillButtonSize, BillButtonSize), "X"))
        {
            // After a delete the selection is cleared, and the recipe caches are rebuilt on the
            // next draw.
            table.billStack.Delete(bill);
            TabBillsDrawer.SelectBill(null);
            TabBillsDrawer.shouldRefreshFilter = true;
            return true;
        }

        if (bill is Bill_Production productionBill)
        {
            // The returned offset places the best-mix button to the left of the workbench buttons.
            float offset = BetterWorkbenchesBillButtons.Draw(productionBill, deleteX, y, BillButtonSize, baseColor);
            BestMixBillButton.Draw(productionBill, deleteX, y, BillButtonSize, baseColor, offset);
        }

        // Only the label area selects the bill, so clicks on the buttons to its right do not also
        // select it.
        if (Widgets.ButtonInvisible(labelRect))
        {
            TabBillsDrawer.SelectBill(bill);
        }

        return false;
    }
}
