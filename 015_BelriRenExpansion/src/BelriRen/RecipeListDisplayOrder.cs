/*
 * Controls the order of the bill tab's recipe list based on the MatchVanillaRecipeSorting setting,
 * which counts as on when settings are not loaded. While the setting is on, both sort entry points
 * leave their list untouched. When it is off, SortInitialRecipeList orders recipes by product
 * category and then product label. The transpiler routes the left part's List.Sort(Comparison)
 * call through SortAvailableRecipes, so that sort also follows the setting.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using System.Reflection.Emit;
using BelriRen;
using RimWorld;
using Verse;

namespace BelriRenExpansion.BelriRen;

internal static class RecipeListDisplayOrder
{
    private static bool ShouldMatchVanillaSorting => BelriRenExpansionMod.Settings?.MatchVanillaRecipeSorting ?? true;

    public static void SortInitialRecipeList(List<RecipeHolder> recipes)
    {
        if (recipes == null || ShouldMatchVanillaSorting)
        {
            return;
        }

        recipes.Sort(CompareLikeBelriRen);
    }

    /// <summary>
    /// Takes the same arguments as List.Sort(Comparison), with the list as the first parameter.
    /// This lets the transpiler swap an instance call for a static call without touching the stack.
    /// </summary>
    public static void SortAvailableRecipes(List<RecipeHolder> recipes, Comparison<RecipeHolder> comparison)
    {
        if (recipes == null || comparison == null || ShouldMatchVanillaSorting)
        {
            return;
        }

        recipes.Sort(comparison);
    }

    /// <summary>
    /// Entries with no produced thing sort last, followed by products with no category. The rest
    /// sort by category label and then product label. For example, two products whose first
    /// categories share a parent compare by their own labels.
    /// </summary>
    private static int CompareLikeBelriRen(RecipeHolder leftHolder, RecipeHolder rightHolder)
    {
        var leftProduct = leftHolder?.recipe?.ProducedThingDef;
        var rightProduct = rightHolder?.recipe?.ProducedThingDef;

        if (leftProduct == null && rightProduct == null)
        {
            return 0;
        }

        if (leftProduct == null)
        {
            return 1;
        }

        if (rightProduct == null)
        {
            return -1;
        }

        var leftCategory = GetBelriRenSortCategory(leftProduct);
        var rightCategory = GetBelriRenSortCategory(rightProduct);

        if (leftCategory == null && rightCategory == null)
        {
            // string.Compare without options uses the current culture, so the order can differ
            // between languages.
            return string.Compare(leftProduct.label, rightProduct.label);
        }

        if (leftCategory == null)
        {
            return 1;
        }

        if (rightCategory == null)
        {
            return -1;
        }

        var categoryComparison = string.Compare(leftCategory.label, rightCategory.label);
        return categoryComparison != 0
            ? categoryComparison
            : string.Compare(leftProduct.label, rightProduct.label);
    }

    /// <summary>
    /// Uses only the first listed category, raised one level to its parent when it has one.
    /// Ancestors further up are never consulted.
    /// </summary>
    private static ThingCategoryDef GetBelriRenSortCategory(ThingDef thingDef)
    {
        if (thingDef?.thingCategories == null || thingDef.thingCategories.Count == 0)
        {
            return null;
        }

        var category = thingDef.thingCategories[0];
        return category?.parent ?? category;
    }
}

internal static class TabBillsDrawerDrawLeftPartSortPatch
{
    /// <summary>
    /// Resolves the Sort overload that takes a Comparison, so Sort calls with other overloads are
    /// left alone.
    /// </summary>
    private static readonly MethodInfo SortMethod = AccessTools.Method(typeof(List<RecipeHolder>), nameof(List<RecipeHolder>.Sort), new[] { typeof(Comparison<RecipeHolder>) });
    private static readonly MethodInfo SortAvailableRecipesMethod = AccessTools.Method(typeof(RecipeListDisplayOrder), nameof(RecipeListDisplayOrder.SortAvailableRecipes));

    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        foreach (var instruction in instructions)
        {
            if (instruction.Calls(SortMethod))
            {
                instruction.opcode = OpCodes.Call;
                instruction.operand = SortAvailableRecipesMethod;
                yield return instruction;
                continue;
            }

            yield return instruction;
        }
    }
}
