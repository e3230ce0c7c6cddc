/*
 * Adds a mod-settings icon to the bill tab's top bar and changes the top bar's layout so that
 * extra buttons fit beside the search box. BelriRenTopBarLayout adds up the width to reserve.
 * TabBillsDrawerTopBarPatch rewrites a drawing method so that each loaded float 110 becomes a call
 * to that sum, and so that it no longer branches on the recipe-selection count.
 * WorkbenchCopyAllTooltipPatch swaps a tooltip key. After the patched method runs, it also draws
 * the auto-bill button to the right of the buttons drawn before it.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using System.Reflection.Emit;
using BelriRenExpansion.Storage;
using BelriRen;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BelriRenExpansion.BelriRen;

[StaticConstructorOnStartup]
internal static class BelriRenSettingsButton
{
    private const float ButtonSize = 24f;
    private const float ButtonRightOffset = 48f;
    private const float ButtonInset = 3f;
    private static readonly Color NormalIconColor = new Color32(0x75, 0x75, 0x7A, 0xFF);
    private static readonly Texture2D SettingsTexture = ContentFinder<Texture2D>.Get("BelriRen/Settings", false);

    /// <summary>
    /// Places a 24-unit square 48 units in from the tab's right edge, at the top. For example,
    /// tabSize.x 400 gives a rect starting at x 352, which Draw(Rect) shrinks by 3 on each side to
    /// an 18-unit button at x 355.
    /// </summary>
    public static void Draw(Vector2 tabSize)
    {
        Draw(new Rect(tabSize.x - ButtonRightOffset, 0f, ButtonSize, ButtonSize));
    }

    public static void Draw(Rect rect)
    {
        // Nothing is drawn until the mod instance exists, because the dialog is built from it.
        // Nothing is drawn either when the texture lookup, run with error reporting off, found no
        // texture.
        if (BelriRenMod.instance is null || SettingsTexture == null)
        {
            return;
        }

        var buttonRect = rect.ContractedBy(ButtonInset);
        TooltipHandler.TipRegion(buttonRect, "ModSettings".Translate());
        // GUI.color is global state, so it is restored after drawing to keep later widgets free of
        // the hover tint.
        var color = GUI.color;
        GUI.color = Mouse.IsOver(buttonRect) ? Color.white : NormalIconColor;
        GUI.DrawTexture(buttonRect, SettingsTexture);
        GUI.color = color;

        if (!Widgets.ButtonInvisible(buttonRect))
        {
            return;
        }

        // At most one settings dialog is opened. Clicking while one is already open only plays the
        // sound.
        if (Find.WindowStack.WindowOfType<Dialog_ModSettings>() == null)
        {
            Find.WindowStack.Add(new Dialog_ModSettings(BelriRenMod.instance));
        }

        SoundDefOf.Tick_High.PlayOneShotOnCamera();
    }
}

internal static class BelriRenTopBarLayout
{
    private const float BelriRenBaseSearchReserve = 110f;
    private const float ExpansionButtonReserve = 56f;
    private const float BetterWorkbenchesButtonReserve = 64f;
    private const float CompositableLoadoutsButtonReserve = 24f;

    /// <summary>
    /// Width kept free beside the search box in the single-panel layout: 110 + 56 = 166 by default,
    /// 230 when BetterWorkbenchesActive is set, and 254 when the auto-bill button is also
    /// available.
    /// </summary>
    public static float GetSinglePanelSearchReserve()
    {
        var reserve = BelriRenBaseSearchReserve + ExpansionButtonReserve;
        if (ModIntegration.BetterWorkbenchesActive)
        {
            reserve += BetterWorkbenchesButtonReserve;
        }

        if (CompositableLoadoutsAutoBillButton.Available)
        {
            reserve += CompositableLoadoutsButtonReserve;
        }

        return reserve;
    }
}

internal static class TabBillsDrawerTopBarPatch
{
    private static readonly MethodInfo RecipeSelectionCountGetter = AccessTools.PropertyGetter(typeof(List<RecipeSelection>), nameof(List<RecipeSelection>.Count));
    private static readonly MethodInfo SearchReserveMethod = AccessTools.Method(typeof(BelriRenTopBarLayout), nameof(BelriRenTopBarLayout.GetSinglePanelSearchReserve));

    /// <summary>
    /// Works as a small state machine over the instruction stream. The first stloc.0 arms it. The
    /// first call to List&lt;RecipeSelection&gt;.Count after that marks the next brtrue or
    /// brtrue.s, and that branch is turned into pop. The count is then thrown away and control
    /// always falls through, just as when the count was zero. Only the first such branch is
    /// replaced.
    /// </summary>
    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var searchRectInitialized = false;
        var waitingForSearchReserveBranch = false;
        var replacedSearchReserveBranch = false;

        foreach (var instruction in instructions)
        {
            if (!searchRectInitialized && instruction.opcode == OpCodes.Stloc_0)
            {
                searchRectInitialized = true;
                yield return instruction;
                continue;
            }

            if (searchRectInitialized && !replacedSearchReserveBranch && instruction.Calls(RecipeSelectionCountGetter))
            {
                waitingForSearchReserveBranch = true;
                yield return instruction;
                continue;
            }

            if (waitingForSearchReserveBranch && (instruction.opcode == OpCodes.Brtrue || instruction.opcode == OpCodes.Brtrue_S))
            {
                // Pop keeps the stack balanced, because brtrue also consumed the count. Editing
                // the instruction in place keeps any labels attached to it.
                instruction.opcode = OpCodes.Pop;
                instruction.operand = null;
                waitingForSearchReserveBranch = false;
                replacedSearchReserveBranch = true;
                yield return instruction;
                continue;
            }

            // Every float literal 110 in the method, before or after the branch, becomes a call
            // that pushes the computed float instead. The value 110 is the same base reserve that
            // GetSinglePanelSearchReserve starts from.
            if (instruction.opcode == OpCodes.Ldc_R4 && instruction.operand is float searchReserve && searchReserve == 110f)
            {
                instruction.opcode = OpCodes.Call;
                instruction.operand = SearchReserveMethod;
            }

            yield return instruction;
        }
    }
}

internal static class WorkbenchCopyAllTooltipPatch
{
    private const float ButtonSpacing = 20f;

    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        foreach (var instruction in instructions)
        {
            // Only this tooltip key is replaced with the mod's own translation key. Every other
            // instruction passes through unchanged.
            if (instruction.opcode == OpCodes.Ldstr && instruction.operand is "IW.CopyJustBillsTip")
            {
                instruction.operand = "BelriRenExpansion_CopyAllBillsTip";
            }

            yield return instruction;
        }
    }

    /// <summary>
    /// Receives the patched method's x and y arguments. It does nothing in side-by-side mode or
    /// when no worktable is selected.
    /// </summary>
    public static void Postfix(float x, float y)
    {
        if (SideBySideBillsTabDrawer.Enabled || TabBillsDrawer.LastSelTable == null)
        {
            return;
        }

        var nextButtonX = GetNextButtonX(x);
        CompositableLoadoutsAutoBillButton.Draw(TabBillsDrawer.LastSelTable, nextButtonX, y);
    }

    /// <summary>
    /// Steps past the buttons drawn before this one. Without Better Workbenches, x moves 20 only
    /// when the bill clipboard holds something. With it, x always moves 20, plus another 40 when
    /// pasting into the selected table is possible, so x 100 becomes 160.
    /// </summary>
    private static float GetNextButtonX(float x)
    {
        if (!ModIntegration.BetterWorkbenchesActive)
        {
            return BillUtility.Clipboard != null ? x + ButtonSpacing : x;
        }

        x += ButtonSpacing;
        if (BetterWorkbenchesIntegration.CanPasteInto(TabBillsDrawer.LastSelTable))
        {
            x += 40f;
        }

        return x;
    }
}
