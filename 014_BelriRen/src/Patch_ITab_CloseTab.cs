using HarmonyLib;
using RimWorld;
using UnityEngine;

namespace BelriRen
{
    [HarmonyPatch(typeof(ITab), "CloseTab")]
    public static class Patch_ITab_CloseTab
    {
        public static void Prefix(ITab __instance)
        {
            // Acts only on the bills tab last drawn, restoring its size to the left-pane width, or
            // to the vanilla size when the mod is off.
            if (__instance == ITab_Bills_FillTab_Patch.lastTab && ITab_Bills_FillTab_Patch.lastTab != null)
            {
                float newWidth = ITab_Bills_Constructor_Patch.leftPartWidth + ITab_Bills_Constructor_Patch.offsetsPartWidth;
                ITab_Bills_FillTab_Patch.fieldSize.SetValue(ITab_Bills_FillTab_Patch.lastTab, Settings.EnabledMod ? new Vector2(newWidth, ITab_Bills_Constructor_Patch.clampedTabHeight) : ITab_Bills_Constructor_Patch.sizeRectOld); // ширина общей панели
            }
        }
    }

    [HarmonyPatch(typeof(MainTabWindow_Inspect), "CloseOpenTab")]
    public static class Patch_MainTabWindow_Inspect_CloseOpenTab
    {
        /// <summary>
        /// Clears the selection state so it does not carry into the next tab that opens.
        /// </summary>
        public static void Postfix()
        {
            TabBillsDrawer.LastSelTable = null;
            TabBillsDrawer.Selections.Clear();

            if (ITab_Bills_FillTab_Patch.lastTab != null)
            {
                float newWidth = ITab_Bills_Constructor_Patch.leftPartWidth + ITab_Bills_Constructor_Patch.offsetsPartWidth;
                ITab_Bills_FillTab_Patch.fieldSize.SetValue(ITab_Bills_FillTab_Patch.lastTab, Settings.EnabledMod ? new Vector2(newWidth, ITab_Bills_Constructor_Patch.clampedTabHeight) : ITab_Bills_Constructor_Patch.sizeRectOld); // ширина общей панели
            }
        }
    }
}
