/*
 * Replaces the drawing of a work table's bills tab. Each call records the tab and draws a header
 * toggle button, plus a logging button in dev mode, and falls back to the vanilla drawing when the
 * mod is disabled. Otherwise it resizes the tab to fit the left panel and one column per
 * selection. It draws both panels through TabBillsDrawer, adds a settings button when anything is
 * selected, and draws the glow effects last. The tab size is read and written by reflection on the
 * private size field, using width constants kept in ITab_Bills_Constructor_Patch.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BelriRen;

[HarmonyPatch(typeof(ITab_Bills), "FillTab")]
public static class ITab_Bills_FillTab_Patch
{
    public static FieldInfo fieldHoveredBill = typeof(ITab_Bills).GetField("mouseoverBill", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// Handle to the tab's private size field, read to place the header buttons and written each
    /// frame to resize the tab.
    /// </summary>
    public static FieldInfo fieldSize = typeof(InspectTabBase).GetField("size", BindingFlags.Instance | BindingFlags.NonPublic);

    public static FieldInfo sizeFieldAccess = typeof(ITab_Bills).GetField("WinSize", BindingFlags.Static | BindingFlags.NonPublic);

    static PropertyInfo SelThingProperty = AccessTools.Property(typeof(ITab_Bills), "SelThing");

    public static Bill HoveredBill = null;

    public static ITab_Bills lastTab = null;

    private static bool Prefix(ITab_Bills __instance)
    {
        lastTab = __instance;

        // The explicit cast throws if the single selected thing is not a work table. Null skips
        // the original FillTab entirely, because the prefix returns false.
        var selTable = (Building_WorkTable)Find.Selector.SingleSelectedThing;
        if (selTable == null)
            return false;

        var selCount = TabBillsDrawer.Selections.Count;

        // Draw toggle mod button
        var size = (Vector2)fieldSize.GetValue(__instance);
        // The toggle sits three slots from the right edge when the mod is enabled with selections,
        // and two slots otherwise. For example, with size.x 500 and selections present, it sits at
        // 500 - 72 = 428.
        var checkRect = new Rect(size.x - 24f * (Settings.EnabledMod ? (selCount > 0 ? 3 : 2) : 2), 0f, 24f, 24f);
        GUI.color = Mouse.IsOver(checkRect) ? Color.white : Assets.fromHEX(0x7489ba);
        GUI.DrawTexture(checkRect.ContractedBy(3f), Settings.EnabledMod ? Assets.Checkbox1Tex : Assets.Checkbox0Tex);
        GUI.color = Color.white;

        if (Widgets.ButtonInvisible(checkRect))
        {
            Settings.ToggleMod();
            // After toggling, the constructor patch's sizing is applied again to this tab, and the
            // size held in sizeRectOld is written back so the new mode starts from that width.
            ITab_Bills_Constructor_Patch.Prefix(__instance);
            fieldSize.SetValue(__instance, ITab_Bills_Constructor_Patch.sizeRectOld);
        }

        // Dev mod button
        if (Utils.InDevMode)
        {
            var devRect = new Rect(size.x - 24f * (Settings.EnabledMod ? 4f : 3f), 0f, 24f, 24f);
            if (Widgets.ButtonText(devRect, "DEV"))
            {
                int idx = 0;
                foreach(var bill in selTable.BillStack)
                {
                    Log.Message($"Bill[{idx++}] {bill.LabelCap} : {bill.ToString()} {bill.GetType().ToString()}");
                }
                var recipes = Utils.GetAvailableRecipes(selTable);
                idx = 0;
                foreach(var recipe in recipes)
                {
                    Log.Message($"Recipe[{idx++}] {recipe.label} : {recipe.recipe.ToString()} {recipe.recipe.GetType().ToString()} : {recipe.recipe.ingredients.Count} -> {recipe.recipe.products.Count}");
                }
            }
        }

        // Mod is off, keep the original tab
        if (Settings.EnabledMod == false)
            return true;

        // The value in HoveredBill is copied into the tab's private mouseoverBill field and then
        // cleared, so it only carries over if it is set again before the next call.
        fieldHoveredBill.SetValue(__instance, HoveredBill);
        HoveredBill = null;

        ITab_Bills_Constructor_Patch.sizeRect = new Vector2(
            ITab_Bills_Constructor_Patch.leftPartWidth + ITab_Bills_Constructor_Patch.rightPartWidth + ITab_Bills_Constructor_Patch.offsetsPartWidth,
            ITab_Bills_Constructor_Patch.clampedTabHeight
        );

        var mainRect = new Rect(new Vector2(0f, 0f), (Vector2)fieldSize.GetValue(__instance));
        if (Utils.InDevMode)
            Log.Message(mainRect.position.ToString());
        mainRect = mainRect.ContractedBy(4f);

        var leftRect = mainRect;
        leftRect.width = ITab_Bills_Constructor_Patch.leftPartWidth;

        var rightRect = mainRect;
        // Each selection adds one column, plus 16 px when there is at least one. With a column
        // width of 200 and two selections, this gives 416.
        rightRect.width = ITab_Bills_Constructor_Patch.rightPartWidth * selCount + (selCount > 0 ? 16f : 0f);
        rightRect.x = leftRect.xMax;

        var totalWidth = ITab_Bills_Constructor_Patch.leftPartWidth + rightRect.width + ITab_Bills_Constructor_Patch.offsetsPartWidth;
        // The tab is resized every frame, so it grows or shrinks as selections are added or
        // removed.
        fieldSize.SetValue(__instance, new Vector2(totalWidth, ITab_Bills_Constructor_Patch.clampedTabHeight));

        TabBillsDrawer.DoAnimations();
        TabBillsDrawer.DrawLeftPart(leftRect, selTable);
        TabBillsDrawer.DrawRightPart(rightRect, selTable);

        // The uncontracted full-width rect is rebuilt so the settings button lands 48 px from the
        // real right edge.
        mainRect = new Rect(new Vector2(0f, 0f), new Vector2(totalWidth, ITab_Bills_Constructor_Patch.sizeRect.y));

        if (selCount > 0)
        {
            var settingsRect = new Rect(mainRect.width - 48f, mainRect.y, 24f, 24f).ContractedBy(3f);
            GUI.color = Mouse.IsOver(settingsRect) ? Color.white : Assets.fromHEX(0x7489ba);
            GUI.DrawTexture(settingsRect, Assets.ButtonSettings);
            if (Widgets.ButtonInvisible(settingsRect))
            {
                var dialog = new Dialog_ModSettings(BelriRenMod.instance);
                Find.WindowStack.Add(dialog);
                SoundDefOf.Tick_High.PlayOneShotOnCamera();
            }
        }

        // Glow effects are drawn after everything else, so they appear on top of the panels.
        GlowDrawer.Draw();

        // Returning false prevents the vanilla FillTab from drawing over the custom layout.
        return false;
    }
}
