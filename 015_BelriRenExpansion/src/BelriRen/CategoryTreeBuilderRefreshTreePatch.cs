/*
 * Harmony postfix on RefreshTree that clears CategoryTreeOrderStabilizer's saved order so the next
 * capture records it afresh.
 */
using HarmonyLib;
using BelriRenExpansion.BelriRen;
using BelriRen;

namespace BelriRenExpansion.BelriRen
{
    [HarmonyPatch(typeof(CategoryTreeBuilder), nameof(CategoryTreeBuilder.RefreshTree))]
    internal static class CategoryTreeBuilderRefreshTreePatch
    {
        public static void Postfix()
        {
            CategoryTreeOrderStabilizer.MarkForRecapture();
        }
    }
}
