/*
 * Adds per-row controls to the recipe list: a quick-add button, a hide/unhide button and, on
 * compact rows, slashes over the icons of missing ingredients. The Harmony prefixes build each
 * button's State, handle its click and let quick-add claim space before the row draws. The
 * postfixes then draw the buttons on top. On compact rows the prefix sets a shared reserve width,
 * the transpiler makes the row's ingredient preview subtract it from its right edge, the slashes
 * apply the same shift, and the postfix clears it. These calls must stay in that order.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using BelriRenExpansion.Storage;
using BelriRen;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BelriRenExpansion.BelriRen;

internal static class RecipePreviewMissingIngredientSlashes
{
    private const float CompactRecipeIconSize = 24f;
    private const float IngredientPreviewIconSize = 20f;
    private const float CompactRecipeIconGap = 8f;
    private const float CompactIngredientRightInset = 4f;
    private const float IngredientGap = 2f;
    private const float CompactSlashVerticalOffset = -4f;
    /// <summary>
    /// A reused buffer that BuildPreviewMissingIngredientMask refills for each row, holding one
    /// entry per preview icon slot; true means a slash is drawn over that icon.
    /// </summary>
    private static readonly List<bool> MissingIngredientMask = new();

    /// <summary>
    /// Returns early unless ingredient previews are enabled, the recipe has a non-empty cached
    /// ingredient list and TryGetMissingIngredients succeeds. The cached count limits how many icon
    /// slots are walked.
    /// </summary>
    public static void DrawCompact(Rect rowRect, RecipeHolder recipeHolder)
    {
        if (!Settings.PreviewRecipeIngredients)
        {
            return;
        }

        if (recipeHolder?.recipe is null || TabBillsDrawer.SimpleIngredientCache is null)
        {
            return;
        }

        if (!TabBillsDrawer.SimpleIngredientCache.TryGetValue(recipeHolder.recipe, out var cachedIngredientCounts) ||
            cachedIngredientCounts is null ||
            cachedIngredientCounts.Count == 0)
        {
            return;
        }

        if (!MissingIngredientIconSlashes.TryGetMissingIngredients(
                recipeHolder.recipe,
                TabBillsDrawer.LastSelTable,
                recipeHolder.style,
                null,
                null,
                true,
                out var missingIngredients))
        {
            return;
        }

        MissingIngredientIconSlashes.BuildPreviewMissingIngredientMask(recipeHolder.recipe, missingIngredients, MissingIngredientMask);
        if (MissingIngredientMask.Count == 0)
        {
            return;
        }

        DrawCompactSlashes(rowRect, recipeHolder.label, cachedIngredientCounts.Count);
    }

    /// <summary>
    /// Walks the icon slots from right to left, starting at the label's right edge minus the
    /// hide-button reserve. For example, xMax 300 and reserve 28 give 272. Slot 0 then sits at 248
    /// (20 + 4 inside that edge) and slot 1 at 226, each slot 22 further left, with tops 24 above
    /// the label bottom.
    /// </summary>
    private static void DrawCompactSlashes(Rect rowRect, string label, int iconCount)
    {
        var labelRect = GetCompactLabelRect(rowRect, label);
        var iconSize = IngredientPreviewIconSize;
        var rightInset = RecipeRowHideButton.AdjustIngredientPreviewRightEdge(labelRect.xMax);
        var xOffset = iconSize + CompactIngredientRightInset;

        for (var i = 0; i < iconCount && i < MissingIngredientMask.Count; i++)
        {
            var iconRect = new Rect(rightInset - xOffset, labelRect.yMax - iconSize + CompactSlashVerticalOffset, iconSize, iconSize);
            if (MissingIngredientMask[i])
            {
                MissingIngredientIconSlashes.DrawSlash(iconRect);
            }

            xOffset += iconSize + IngredientGap;
        }
    }

    /// <summary>
    /// Rebuilds the label rect from the row. The label starts after the 24-unit recipe icon and an
    /// 8-unit gap, and both rects are inset by 4. The bottom comes to rowRect.y + max(textHeight +
    /// 6, 28), so a text height of 20 gives 26, which is raised to 28.
    /// </summary>
    private static Rect GetCompactLabelRect(Rect rowRect, string label)
    {
        var infoRect = rowRect.ContractedBy(4f);
        var labelRect = rowRect;
        labelRect.xMin = infoRect.xMin + CompactRecipeIconSize + CompactRecipeIconGap;
        labelRect = labelRect.ContractedBy(4f);

        var font = Text.Font;
        // Text.Font is global state, so it is switched to Small only for the measurement and then
        // restored.
        Text.Font = GameFont.Small;
        var labelHeight = Text.CalcHeight(label ?? string.Empty, labelRect.width) + 2f;
        Text.Font = font;

        infoRect.height = Mathf.Max(labelHeight + 4f, 28f);
        labelRect.yMax = infoRect.yMax - 4f;
        return labelRect;
    }
}

internal static class RecipeRowHideButton
{
    private const float ButtonSize = 18f;
    private const float ButtonRightMargin = 14f;
    private const float IngredientPreviewGap = 4f;
    private const float MinRowHeight = 28f;
    private const float CompactButtonVerticalOffset = 3f;
    private static readonly Color NormalIconColor = new Color32(0x75, 0x75, 0x7A, 0xFF);
    /// <summary>
    /// How far the compact ingredient preview is shifted left. SetIngredientPreviewReserve sets it
    /// per row, and the compact postfix clears it.
    /// </summary>
    private static float currentIngredientPreviewReserve;

    /// <summary>
    /// Each tooltip is translated once, on first use, and reused on later frames.
    /// </summary>
    private static string HideRecipeTip => hideRecipeTip ??= "BelriRenExpansion_HideRecipeTip".Translate();
    private static string ShowRecipeTip => showRecipeTip ??= "BelriRenExpansion_ShowRecipeTip".Translate();
    private static string hideRecipeTip;
    private static string showRecipeTip;

    public static bool Enabled => BelriRenExpansionMod.Settings?.ShowHideRecipeButton ?? true;

    /// <summary>
    /// Returns default, whose CanUse is false, when the feature is off or the row gets no button.
    /// Callers can therefore pass the result on without checking it.
    /// </summary>
    public static State Prepare(Rect rowRect, RecipeHolder recipeHolder, bool isCompactRow = false)
    {
        if (!Enabled)
        {
            return default;
        }

        var workTable = TabBillsDrawer.LastSelTable;
        var recipe = recipeHolder?.recipe;
        if (!CanShowButton(workTable, recipe, out var showingHiddenRecipes))
        {
            return default;
        }

        return new State(true, GetButtonRect(rowRect, isCompactRow), workTable, recipe, showingHiddenRecipes);
    }

    /// <summary>
    /// Variant without a State that computes the rect itself, always without the compact offset.
    /// </summary>
    public static void HandleClick(Rect rowRect, RecipeHolder recipeHolder)
    {
        if (!Enabled)
        {
            return;
        }

        var workTable = TabBillsDrawer.LastSelTable;
        var recipe = recipeHolder?.recipe;
        if (!CanShowButton(workTable, recipe, out var showingHiddenRecipes))
        {
            return;
        }

        var buttonRect = GetButtonRect(rowRect);
        if (!Widgets.ButtonInvisible(buttonRect))
        {
            return;
        }

        // Toggles the recipe: in normal view it becomes hidden, and in hidden view it becomes
        // visible again. The selected bill is cleared. The higher tick plays on unhide and the
        // lower tick on hide.
        HiddenRecipeStore.SetHidden(workTable, recipe, !showingHiddenRecipes);
        TabBillsDrawer.SelectBill(null);
        (showingHiddenRecipes ? SoundDefOf.Tick_High : SoundDefOf.Tick_Low).PlayOneShotOnCamera();
    }

    public static void HandleClick(State state)
    {
        if (!state.CanUse)
        {
            return;
        }

        if (!Widgets.ButtonInvisible(state.ButtonRect))
        {
            return;
        }

        HiddenRecipeStore.SetHidden(state.WorkTable, state.Recipe, !state.ShowingHiddenRecipes);
        TabBillsDrawer.SelectBill(null);
        (state.ShowingHiddenRecipes ? SoundDefOf.Tick_High : SoundDefOf.Tick_Low).PlayOneShotOnCamera();
    }

    public static void SetIngredientPreviewReserve(State state)
    {
        // Reserves 28 units, the MinRowHeight value, only on rows where the hide button is usable.
        currentIngredientPreviewReserve = state.CanUse ? MinRowHeight : 0f;
    }

    public static void ClearIngredientPreviewReserve()
    {
        currentIngredientPreviewReserve = 0f;
    }

    public static float AdjustIngredientPreviewRightEdge(float rightEdge)
    {
        return rightEdge - currentIngredientPreviewReserve;
    }

    public static void Draw(Rect rowRect, RecipeHolder recipeHolder)
    {
        if (!Enabled)
        {
            return;
        }

        var workTable = TabBillsDrawer.LastSelTable;
        var recipe = recipeHolder?.recipe;
        if (!CanShowButton(workTable, recipe, out var showingHiddenRecipes))
        {
            return;
        }

        Draw(GetButtonRect(rowRect), showingHiddenRecipes);
    }

    public static void Draw(State state)
    {
        if (!state.CanUse)
        {
            return;
        }

        Draw(state.ButtonRect, state.ShowingHiddenRecipes);
    }

    private static void Draw(Rect buttonRect, bool showingHiddenRecipes)
    {
        TooltipHandler.TipRegion(buttonRect, showingHiddenRecipes ? ShowRecipeTip : HideRecipeTip);
        var previousColor = GUI.color;
        GUI.color = Mouse.IsOver(buttonRect) ? Color.white : NormalIconColor;
        GUI.DrawTexture(buttonRect, showingHiddenRecipes ? BelriRenExpansionTextures.ShowRecipe : BelriRenExpansionTextures.HideRecipe);
        GUI.color = previousColor;
    }

    /// <summary>
    /// Right-aligns the button 14 units from the row edge and centres it in a height of at least
    /// 28. For example, a row at x 0 that is 300 wide and 20 high uses a row height of 28 and gets
    /// x 268 and y row.y + 5, or row.y + 8 on compact rows.
    /// </summary>
    public static Rect GetButtonRect(Rect rowRect, bool isCompactRow = false)
    {
        var rowHeight = Mathf.Max(rowRect.height, MinRowHeight);
        var extraVerticalOffset = isCompactRow ? CompactButtonVerticalOffset : 0f;
        return new Rect(
            rowRect.xMax - ButtonRightMargin - ButtonSize,
            rowRect.y + (rowHeight - ButtonSize) / 2f + extraVerticalOffset,
            ButtonSize,
            ButtonSize);
    }

    /// <summary>
    /// A button appears only on recipes visible in the current view mode, using the same test that
    /// RecipeFilteringPatch filters with. Each click therefore moves the recipe out of the current
    /// view.
    /// </summary>
    private static bool CanShowButton(Building_WorkTable workTable, RecipeDef recipe, out bool showingHiddenRecipes)
    {
        showingHiddenRecipes = false;
        if (workTable == null || recipe == null)
        {
            return false;
        }

        showingHiddenRecipes = HiddenRecipeViewMode.ShowingHiddenRecipes(workTable);
        var hidden = HiddenRecipeStore.IsHidden(workTable, recipe);
        return showingHiddenRecipes ? hidden : !hidden;
    }

    /// <summary>
    /// Snapshot taken by Prepare, so click handling and drawing in the same frame use one rect and
    /// one view mode.
    /// </summary>
    public readonly struct State
    {
        public State(bool canUse, Rect buttonRect, Building_WorkTable workTable, RecipeDef recipe, bool showingHiddenRecipes)
        {
            CanUse = canUse;
            ButtonRect = buttonRect;
            WorkTable = workTable;
            Recipe = recipe;
            ShowingHiddenRecipes = showingHiddenRecipes;
        }

        public bool CanUse { get; }

        public Rect ButtonRect { get; }

        public Building_WorkTable WorkTable { get; }

        public RecipeDef Recipe { get; }

        public bool ShowingHiddenRecipes { get; }
    }
}

internal static class DrawRecipePreviewPatch
{
    /// <summary>
    /// Quick-add is prepared on the incoming rect and may adjust that rect by reference before the
    /// hide button is placed from the result. Both clicks are handled before the original row
    /// draws, and __state carries both States to the postfix.
    /// </summary>
    public static void Prefix(ref Rect recipePreviewRect, RecipeHolder data, out RecipeRowPatchState __state)
    {
        var quickAdd = RecipeRowQuickAddButton.Prepare(recipePreviewRect, data);
        RecipeRowQuickAddButton.HandleClick(quickAdd, data);
        RecipeRowQuickAddButton.ReserveSpace(ref recipePreviewRect, quickAdd);

        var hide = RecipeRowHideButton.Prepare(recipePreviewRect, data);
        RecipeRowHideButton.HandleClick(hide);
        __state = new RecipeRowPatchState(quickAdd, hide);
    }

    public static void Postfix(RecipeRowPatchState __state)
    {
        RecipeRowQuickAddButton.Draw(__state.QuickAdd);
        RecipeRowHideButton.Draw(__state.Hide);
    }
}

internal static class DrawRecipePreviewCompactPatch
{
    public static void Prefix(ref Rect recipePreviewRect, RecipeHolder data, out RecipeRowPatchState __state)
    {
        var quickAdd = RecipeRowQuickAddButton.Prepare(recipePreviewRect, data, isCompactRow: true);
        RecipeRowQuickAddButton.HandleClick(quickAdd, data);
        RecipeRowQuickAddButton.ReserveSpace(ref recipePreviewRect, quickAdd);

        var hide = RecipeRowHideButton.Prepare(recipePreviewRect, data, isCompactRow: true);
        RecipeRowHideButton.HandleClick(hide);
        RecipeRowHideButton.SetIngredientPreviewReserve(hide);
        __state = new RecipeRowPatchState(quickAdd, hide);
    }

    /// <summary>
    /// The slashes are drawn after quick-add and before the hide button. The reserve is cleared
    /// last so that it does not carry over into other rows.
    /// </summary>
    public static void Postfix(Rect recipePreviewRect, RecipeHolder data, RecipeRowPatchState __state)
    {
        RecipeRowQuickAddButton.Draw(__state.QuickAdd);
        RecipePreviewMissingIngredientSlashes.DrawCompact(recipePreviewRect, data);
        RecipeRowHideButton.Draw(__state.Hide);
        RecipeRowHideButton.ClearIngredientPreviewReserve();
    }

    /// <summary>
    /// After the first load of SimpleIngredientCache, a call is inserted after the first Rect.xMax
    /// getter. That call passes the value through AdjustIngredientPreviewRightEdge, which moves the
    /// ingredient preview left by the current reserve. Later xMax reads are left unchanged.
    /// </summary>
    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var simpleIngredientCacheField = AccessTools.Field(typeof(TabBillsDrawer), nameof(TabBillsDrawer.SimpleIngredientCache));
        var rectXMaxGetter = AccessTools.PropertyGetter(typeof(Rect), nameof(Rect.xMax));
        var adjustRightEdge = AccessTools.Method(typeof(RecipeRowHideButton), nameof(RecipeRowHideButton.AdjustIngredientPreviewRightEdge));
        var sawIngredientCache = false;
        var patchedRightEdge = false;

        foreach (var instruction in instructions)
        {
            yield return instruction;

            if (instruction.opcode == OpCodes.Ldsfld && Equals(instruction.operand, simpleIngredientCacheField))
            {
                sawIngredientCache = true;
            }

            if (sawIngredientCache && !patchedRightEdge && instruction.Calls(rectXMaxGetter))
            {
                yield return new CodeInstruction(OpCodes.Call, adjustRightEdge);
                patchedRightEdge = true;
            }
        }
    }
}

/// <summary>
/// Bundles both button states so they fit in Harmony's single __state slot between the prefix and
/// the postfix.
/// </summary>
internal readonly struct RecipeRowPatchState
{
    public RecipeRowPatchState(RecipeRowQuickAddButton.State quickAdd, RecipeRowHideButton.State hide)
    {
        QuickAdd = quickAdd;
        Hide = hide;
    }

    public RecipeRowQuickAddButton.State QuickAdd { get; }

    public RecipeRowHideButton.State Hide { get; }
}
