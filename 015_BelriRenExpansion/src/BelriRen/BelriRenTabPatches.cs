using BelriRen;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace BelriRenExpansion.BelriRen;

/// <summary>
/// Postfix on BelriRen's bills-tab constructor patch: in the side-by-side layout a new tab is sized
/// for the two columns. BelriRen's patch method is static, so the tab is bound by position.
/// </summary>
internal static class BelriRenConstructorPatch
{
    public static void Postfix([HarmonyArgument(0)] ITab_Bills tab)
    {
        if (!global::BelriRen.Settings.EnabledMod || !SideBySideBillsTabDrawer.Enabled || tab == null)
        {
            return;
        }

        Vector2 size = new Vector2(SideBySideBillsTabDrawer.Width, ITab_Bills_Constructor_Patch.clampedTabHeight);
        ITab_Bills_FillTab_Patch.sizeFieldAccess.SetValue(null, size);
        ITab_Bills_FillTab_Patch.fieldSize.SetValue(tab, size);
    }
}

/// <summary>
/// Prefix and postfix on BelriRen's FillTab prefix. In the side-by-side layout this mod draws the
/// tab and both BelriRen's prefix and the game's tab are skipped; in BelriRen's single-panel layout
/// the hidden-recipes toggle and the settings button are added right of its search box.
/// </summary>
internal static class BelriRenFillTabPatch
{
    private const float ButtonSize = 24f;

    public static bool Prefix([HarmonyArgument(0)] ITab_Bills tab, ref bool __result)
    {
        if (!global::BelriRen.Settings.EnabledMod || !SideBySideBillsTabDrawer.Enabled || !(Find.Selector.SingleSelectedThing is Building_WorkTable table))
        {
            return true;
        }

        ITab_Bills_FillTab_Patch.lastTab = tab;
        ITab_Bills_FillTab_Patch.fieldHoveredBill.SetValue(tab, ITab_Bills_FillTab_Patch.HoveredBill);
        ITab_Bills_FillTab_Patch.HoveredBill = null;

        float height = ITab_Bills_Constructor_Patch.clampedTabHeight;
        float width = SideBySideBillsTabDrawer.Draw(tab, table, height);
        ITab_Bills_FillTab_Patch.fieldSize.SetValue(tab, new Vector2(width, height));
        __result = false;
        return false;
    }

    public static void Postfix(bool __result)
    {
        if (__result || SideBySideBillsTabDrawer.Enabled || TabBillsDrawer.LastSelTable == null)
        {
            return;
        }

        // The space this mod reserves right of the search box ends where BelriRen's own toggle
        // buttons begin, three slots from the left pane's edge.
        float right = ITab_Bills_Constructor_Patch.leftPartWidth + ITab_Bills_Constructor_Patch.offsetsPartWidth - 3f * ButtonSize;
        RecipeVisibilityToggleButton.Draw(new Rect(right - 2f * ButtonSize - 8f, 0f, ButtonSize, ButtonSize));
        BelriRenSettingsButton.Draw(new Rect(right - ButtonSize - 8f, 0f, ButtonSize, ButtonSize));
    }
}
