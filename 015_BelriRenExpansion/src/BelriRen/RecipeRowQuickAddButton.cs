/*
 * Draws a small "+" button at the left edge of a recipe row that queues a bill for that row's
 * recipe on the bills drawer's last selected work table, while leaving the drawer's recipe
 * selection as it was. There are two ways to call it. The stateless overloads of ReserveSpace,
 * HandleClick and Draw recompute fit and usability from the row rect on every call. Prepare
 * instead computes a State once, so that reserving space, click handling and drawing all agree for
 * that row. The button appears only when the setting is on, the row is wide enough, a table was
 * last selected and the holder has a recipe.
 */
using System.Collections.Generic;
using BelriRen;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BelriRenExpansion.BelriRen;

internal static class RecipeRowQuickAddButton {
    private const float ButtonSize = 18f;
    private const float ButtonLeftMargin = 4f;
    private const float ButtonGap = 4f;
    private const float MinRowHeight = 28f;
    private const float MinRemainingRowWidth = 80f;
    private const float CompactRowVerticalOffset = 4f;
    private static readonly Color ButtonColor = new(0.31f, 0.25f, 0.15f, 1f);
    private static readonly Color ButtonHoverColor = new(0.45f, 0.35f, 0.19f, 1f);
    private static readonly Color BorderColor = new(0.74f, 0.66f, 0.47f, 1f);
    /// <summary>
    /// Translated once on first use by AddBillTip, then reused.
    /// </summary>
    private static string addBillTip;

    /// <summary>
    /// Treated as off while the mod settings object is null.
    /// </summary>
    public static bool Enabled => BelriRenExpansionMod.Settings?.ShowQuickAddBillButton ?? false;

    /// <summary>
    /// Space can be reserved even when the button can't be used, such as when no table is selected,
    /// so the row layout stays the same. ButtonRect is only computed when the button is usable and
    /// is left as default otherwise. Pass the row rect before ReserveSpace shifts it, because the
    /// button sits in the strip that the shift frees up.
    /// </summary>
    public static State Prepare(Rect rowRect, RecipeHolder recipeHolder, bool isCompactRow = false) {
        bool shouldReserveSpace = Enabled && CanFit(rowRect);
        bool canUse = shouldReserveSpace && TabBillsDrawer.LastSelTable != null && recipeHolder?.recipe != null;
        Rect buttonRect = canUse ? GetButtonRect(rowRect, isCompactRow) : default;
        return new State(shouldReserveSpace, canUse, buttonRect);
    }

    public static void ReserveSpace(ref Rect rowRect) {
        if (!Enabled || !CanFit(rowRect)) {
            return;
        }

        // Shifts the row content right by 26 px (18 button + 4 margin + 4 gap), leaving that strip
        // for the button.
        rowRect.xMin += ReservedWidth;
    }

    public static void ReserveSpace(ref Rect rowRect, State state) {
        if (!state.ShouldReserveSpace) {
            return;
        }

        rowRect.xMin += ReservedWidth;
    }

    /// <summary>
    /// The rowRect passed here should be the same unshifted rect used for reservation, or the
    /// button lands inside the row content.
    /// </summary>
    public static void HandleClick(Rect rowRect, RecipeHolder recipeHolder, bool isCompactRow) {
        if (!CanUse(rowRect, recipeHolder)) {
            return;
        }

        if (Widgets.ButtonInvisible(GetButtonRect(rowRect, isCompactRow))) {
            AddBill(recipeHolder);
        }
    }

    public static void HandleClick(State state, RecipeHolder recipeHolder) {
        if (!state.CanUse) {
            return;
        }

        if (Widgets.ButtonInvisible(state.ButtonRect)) {
            AddBill(recipeHolder);
        }
    }

    public static void Draw(Rect rowRect, RecipeHolder recipeHolder, bool isCompactRow) {
        if (!CanUse(rowRect, recipeHolder)) {
            return;
        }

        Draw(GetButtonRect(rowRect, isCompactRow));
    }

    public static void Draw(State state) {
        if (!state.CanUse) {
            return;
        }

        Draw(state.ButtonRect);
    }

    /// <summary>
    /// GUI.color, Text.Anchor and Text.Font are saved and put back at the end, so drawing that
    /// follows is not tinted or realigned.
    /// </summary>
    private static void Draw(Rect buttonRect) {
        TooltipHandler.TipRegion(buttonRect, AddBillTip);

        Color oldColor = GUI.color;
        TextAnchor oldAnchor = Text.Anchor;
        GameFont oldFont = Text.Font;

        GUI.color = Mouse.IsOver(buttonRect) ? ButtonHoverColor : ButtonColor;
        Widgets.DrawBoxSolid(buttonRect, GUI.color);

        GUI.color = BorderColor;
        Widgets.DrawBox(buttonRect);

        Text.Anchor = TextAnchor.MiddleCenter;
        Text.Font = GameFont.Small;
        GUI.color = Color.white;
        Widgets.Label(buttonRect, "+");

        Text.Font = oldFont;
        Text.Anchor = oldAnchor;
        GUI.color = oldColor;
    }

    private static string AddBillTip => addBillTip ??= "BelriRenExpansion_AddBillTip".Translate();

    private static float ReservedWidth => ButtonSize + ButtonLeftMargin + ButtonGap;

    /// <summary>
    /// Applies the same checks as Prepare, recomputed on every call.
    /// </summary>
    private static bool CanUse(Rect rowRect, RecipeHolder recipeHolder) {
        return Enabled && CanFit(rowRect) && TabBillsDrawer.LastSelTable != null && recipeHolder?.recipe != null;
    }

    private static bool CanFit(Rect rowRect) {
        // With 26 px reserved, the row must be wider than 106 px, which leaves at least 80 px for
        // its content.
        return rowRect.width > ReservedWidth + MinRemainingRowWidth;
    }

    private static Rect GetButtonRect(Rect rowRect, bool isCompactRow) {
        // Short rows are centred as if they were 28 px tall. For example, a 24 px row gives (28 -
        // 18) / 2 = 5 px down, and a compact row adds 4 more for 9 px.
        float rowHeight = Mathf.Max(rowRect.height, MinRowHeight);
        float verticalOffset = isCompactRow ? CompactRowVerticalOffset : 0f;
        return new Rect(
            rowRect.x + ButtonLeftMargin,
            rowRect.y + (rowHeight - ButtonSize) / 2f + verticalOffset,
            ButtonSize,
            ButtonSize);
    }

    /// <summary>
    /// SelectRecipe changes the drawer's shared selection state, so the selection list and locked
    /// selection are copied first. They are put back whether or not the bill was added.
    /// </summary>
    private static void AddBill(RecipeHolder recipeHolder) {
        List<RecipeSelection> previousSelections = new(TabBillsDrawer.Selections);
        RecipeSelection previousLockedSelection = TabBillsDrawer.LockedSelection;
        RecipeSelection selection = TabBillsDrawer.SelectRecipe(recipeHolder.recipe, recipeHolder.style);
        bool added = selection != null && TabBillsDrawer.TryAddBillToQueue(selection);
        RestoreSelection(previousSelections, previousLockedSelection);

        // The tick only plays when a bill was actually queued.
        if (added) {
            SoundDefOf.Tick_High.PlayOneShotOnCamera();
        }
    }

    private static void RestoreSelection(List<RecipeSelection> previousSelections, RecipeSelection previousLockedSelection) {
        TabBillsDrawer.Selections.Clear();
        TabBillsDrawer.Selections.AddRange(previousSelections);
        TabBillsDrawer.LockedSelection = previousLockedSelection;
    }

    public readonly struct State {
        public State(bool shouldReserveSpace, bool canUse, Rect buttonRect) {
            ShouldReserveSpace = shouldReserveSpace;
            CanUse = canUse;
            ButtonRect = buttonRect;
        }

        public bool ShouldReserveSpace { get; }

        public bool CanUse { get; }

        public Rect ButtonRect { get; }
    }
}
