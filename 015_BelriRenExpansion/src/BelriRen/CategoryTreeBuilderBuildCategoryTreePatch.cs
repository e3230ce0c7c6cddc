/*
 * Harmony prefix that re-sorts the recipe list passed as BuildCategoryTree's first argument into
 * the order held by CategoryTreeOrderStabilizer before the tree is built.
 */
using HarmonyLib;
using BelriRenExpansion.BelriRen;
using BelriRen;
using System.Collections.Generic;

namespace BelriRenExpansion.BelriRen
{
    [HarmonyPatch(typeof(CategoryTreeBuilder), "BuildCategoryTree")]
    internal static class CategoryTreeBuilderBuildCategoryTreePatch
    {
        public static void Prefix([HarmonyArgument(0)] ref List<RecipeHolder> recipeList)
        {
            CategoryTreeOrderStabilizer.Apply(ref recipeList);
        }
    }
}
