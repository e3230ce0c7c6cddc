/*
 * A Harmony prefix on Window.PreClose: when a Dialog_BillConfig closes, it calls DoCache on every
 * TabBillsDrawer selection with that selection's own material.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace BelriRen
{
    [HarmonyPatch(typeof(Window), nameof(Window.PreClose))]
    public static class Patch_Window_PreClose
    {
        public static void Prefix(Window __instance)
        {
            if (__instance is Dialog_BillConfig)
            {
                foreach (var sel in TabBillsDrawer.Selections)
                    sel.DoCache(sel.material);
            }
        }
    }
}
