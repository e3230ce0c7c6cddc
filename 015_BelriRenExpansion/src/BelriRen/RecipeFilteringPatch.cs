/*
 * Filters the recipe list passed to a drawing method. In normal view a worktable's hidden recipes
 * are left out; in hidden view only the hidden ones are kept. The Harmony prefix replaces the
 * first argument by reference. Its result is cached by worktable, input list reference, list count
 * and HiddenRecipeStore.Version, so frames with unchanged inputs reuse the earlier list. A second
 * cache records, per worktable and version, whether anything is hidden at all.
 */
using System.Collections.Generic;
using HarmonyLib;
using BelriRenExpansion.Storage;
using BelriRen;
using RimWorld;
using Verse;

namespace BelriRenExpansion.BelriRen;

internal static class RecipeFilteringPatch
{
    private static Building_WorkTable cachedWorkbench;
    private static List<RecipeHolder> cachedInputList;
    private static int cachedInputCount = -1;
    private static List<RecipeHolder> cachedResultList;
    private static int cachedHiddenVersion = -1;
    private static Building_WorkTable cachedAnyHiddenWorkbench;
    private static int cachedAnyHiddenVersion = -1;
    private static bool cachedAnyHidden;

    public static void Prefix([HarmonyArgument(0)] ref List<RecipeHolder> recipeList)
    {
        var workTable = TabBillsDrawer.LastSelTable;
        if (recipeList == null || recipeList.Count == 0 || workTable == null)
        {
            return;
        }

        // A change of version, worktable, list object or list count forces a recompute; otherwise
        // the cached result is handed back directly.
        var hiddenVersion = HiddenRecipeStore.Version;
        if (ReferenceEquals(cachedWorkbench, workTable) && ReferenceEquals(cachedInputList, recipeList) && cachedInputCount == recipeList.Count && cachedHiddenVersion == hiddenVersion)
        {
            recipeList = cachedResultList;
            return;
        }

        var recipes = recipeList;
        var anyHidden = AnyHidden(workTable, hiddenVersion);
        if (anyHidden)
        {
            CategoryTreeOrderStabilizer.CaptureIfNeeded(recipes);
        }

        // When nothing is hidden, the view mode is notified and the input list is passed through
        // and cached unchanged.
        if (!anyHidden)
        {
            HiddenRecipeViewMode.HandleHiddenStateChanged(workTable);
            recipeList = recipes;
            CacheResult(workTable, recipes, recipes, hiddenVersion);
            return;
        }

        var showingHiddenRecipes = HiddenRecipeViewMode.ShowingHiddenRecipes(workTable);
        // filtered stays null until the first recipe is excluded, so when nothing is dropped the
        // original list is returned with no allocation. For example, with [A, B, C], B hidden and
        // the normal view: A is skipped while filtered is null, B creates filtered and back-fills
        // A, and C is appended, giving [A, C].
        List<RecipeHolder> filtered = null;
        for (var i = 0; i < recipes.Count; i++)
        {
            var holder = recipes[i];
            if (ShouldShowRecipe(workTable, holder?.recipe, showingHiddenRecipes))
            {
                filtered?.Add(holder);
                continue;
            }

            if (filtered == null)
            {
                // The capacity is Count - 1 because at least the current entry is dropped.
                filtered = new List<RecipeHolder>(recipes.Count - 1);
                for (var j = 0; j < i; j++)
                {
                    filtered.Add(recipes[j]);
                }
            }
        }

        recipeList = filtered ?? recipes;
        CacheResult(workTable, recipes, recipeList, hiddenVersion);
    }

    private static void CacheResult(Building_WorkTable workTable, List<RecipeHolder> inputList, List<RecipeHolder> resultList, int hiddenVersion)
    {
        cachedWorkbench = workTable;
        cachedInputList = inputList;
        cachedInputCount = inputList.Count;
        cachedResultList = resultList;
        cachedHiddenVersion = hiddenVersion;
    }

    private static bool AnyHidden(Building_WorkTable workTable, int hiddenVersion)
    {
        if (ReferenceEquals(cachedAnyHiddenWorkbench, workTable) && cachedAnyHiddenVersion == hiddenVersion)
        {
            return cachedAnyHidden;
        }

        cachedAnyHidden = HiddenRecipeStore.AnyHidden(workTable);
        cachedAnyHiddenWorkbench = workTable;
        cachedAnyHiddenVersion = hiddenVersion;
        return cachedAnyHidden;
    }

    /// <summary>
    /// Null recipes are never shown. In hidden view only hidden recipes pass; otherwise only
    /// unhidden ones do. RecipeRowHideButton.CanShowButton applies the same rule.
    /// </summary>
    private static bool ShouldShowRecipe(Building_WorkTable workTable, RecipeDef recipe, bool showingHiddenRecipes)
    {
        if (recipe == null)
        {
            return false;
        }

        var hidden = HiddenRecipeStore.IsHidden(workTable, recipe);
        return showingHiddenRecipes ? hidden : !hidden;
    }
}
