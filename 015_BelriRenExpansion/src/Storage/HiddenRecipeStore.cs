/*
 * Answers and changes whether a recipe is hidden on a workbench, routing each call by the hide
 * scope set in the settings. The specific-workbench scope keeps its sets here, keyed weakly by
 * bench instance and saved with each bench through the ExposeData postfix. The workbench-type and
 * everywhere scopes delegate to the game component. Each SetHidden call, and each scope or sorting
 * change in the settings window, goes through RefreshBelriRen. Data stored for scopes that are not
 * currently selected is kept but not consulted.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using BelriRenExpansion.BelriRen;

namespace BelriRenExpansion.Storage;

internal static class HiddenRecipeStore
{
    private const string ScribeKey = "BelriRenExpansion_HiddenRecipes";

    /// <summary>
    /// ConditionalWeakTable ties each entry to the bench object without keeping the bench alive, so
    /// benches need no extra field of their own.
    /// </summary>
    private static readonly ConditionalWeakTable<Building_WorkTable, HiddenRecipeState> HiddenRecipes =
        new ConditionalWeakTable<Building_WorkTable, HiddenRecipeState>();

    private static HideScope CurrentScope
    {
        get
        {
            var settings = BelriRenExpansionMod.Settings;
            // Falls back to the everywhere scope, the same as the settings default, while Settings
            // is not yet assigned.
            return settings?.HideScope ?? HideScope.Everywhere;
        }
    }

    /// <summary>
    /// Goes up by one on each RefreshBelriRen call and is never reset in this code.
    /// </summary>
    public static int Version { get; private set; }

    public static bool IsHidden(Building_WorkTable workTable, RecipeDef recipe)
    {
        if (workTable == null || recipe == null)
        {
            return false;
        }

        switch (CurrentScope)
        {
            case HideScope.WorkbenchType:
                // Comparing with true turns the null result from a missing game into false.
                return BelriRenExpansionGameComponent.Current?.IsHiddenForWorkbenchType(workTable.def.defName, recipe.defName) == true;
            case HideScope.Everywhere:
                return BelriRenExpansionGameComponent.Current?.IsHiddenEverywhere(recipe.defName) == true;
            // Any other scope value, including SpecificWorkbench, reads this bench's own set.
            default:
                return HiddenRecipes.TryGetValue(workTable, out HiddenRecipeState state)
                    && state.HiddenRecipeDefNames.Contains(recipe.defName);
        }
    }

    public static void SetHidden(Building_WorkTable workTable, RecipeDef recipe, bool hidden)
    {
        if (workTable == null || recipe == null)
        {
            return;
        }

        switch (CurrentScope)
        {
            case HideScope.WorkbenchType:
                BelriRenExpansionGameComponent.Current?.SetHiddenForWorkbenchType(workTable.def.defName, recipe.defName, hidden);
                break;
            case HideScope.Everywhere:
                BelriRenExpansionGameComponent.Current?.SetHiddenEverywhere(recipe.defName, hidden);
                break;
            default:
                SetHiddenForSpecificWorkbench(workTable, recipe.defName, hidden);
                break;
        }

        // These calls run whatever the scope, even when no game component was found, so the views
        // refresh after every call with non-null arguments.
        BelriRenExpansion.BelriRen.HiddenRecipeViewMode.HandleHiddenStateChanged(workTable);
        RefreshBelriRen();
    }

    public static bool AnyHidden(Building_WorkTable workTable)
    {
        if (workTable == null)
        {
            return false;
        }

        switch (CurrentScope)
        {
            case HideScope.WorkbenchType:
                return BelriRenExpansionGameComponent.Current?.AnyHiddenForWorkbenchType(workTable.def.defName) == true;
            case HideScope.Everywhere:
                return BelriRenExpansionGameComponent.Current?.AnyHiddenEverywhereFor(workTable) == true;
            default:
                return HiddenRecipes.TryGetValue(workTable, out HiddenRecipeState state)
                    && state.HiddenRecipeDefNames.Count > 0;
        }
    }

    public static void ExposeData(Building_WorkTable workTable)
    {
        List<string> hiddenRecipeDefNames = null;

        // Only a bench with at least one hidden name gets a list; the others pass null. Saving
        // does not depend on the current scope, so per-bench data survives scope switches.
        if (Scribe.mode == LoadSaveMode.Saving
            && workTable != null
            && HiddenRecipes.TryGetValue(workTable, out HiddenRecipeState state)
            && state.HiddenRecipeDefNames.Count > 0)
        {
            hiddenRecipeDefNames = new List<string>(state.HiddenRecipeDefNames);
        }

        Scribe_Collections.Look(ref hiddenRecipeDefNames, ScribeKey, LookMode.Value);

        // On load, the list read back, whether null or not, replaces this bench's entry.
        if (Scribe.mode == LoadSaveMode.LoadingVars)
        {
            SetHiddenRecipeDefNames(workTable, hiddenRecipeDefNames);
        }
    }

    public static void RefreshBelriRen()
    {
        Version++;
        global::BelriRen.TabBillsDrawer.shouldRefreshFilter = true;
        SideBySideBillsTabDrawer.InvalidateRecipeList();
    }

    private static void SetHiddenForSpecificWorkbench(Building_WorkTable workTable, string recipeDefName, bool hidden)
    {
        if (hidden)
        {
            HiddenRecipeState state = HiddenRecipes.GetOrCreateValue(workTable);
            state.HiddenRecipeDefNames.Add(recipeDefName);
            return;
        }

        // Removing the last name drops the entry, so AnyHidden and ExposeData treat the bench as
        // having nothing hidden.
        if (HiddenRecipes.TryGetValue(workTable, out HiddenRecipeState existing))
        {
            existing.HiddenRecipeDefNames.Remove(recipeDefName);
            if (existing.HiddenRecipeDefNames.Count == 0)
            {
                HiddenRecipes.Remove(workTable);
            }
        }
    }

    private static void SetHiddenRecipeDefNames(Building_WorkTable workTable, List<string> hiddenRecipeDefNames)
    {
        if (workTable == null)
        {
            return;
        }

        // Removes the entry first, so loading replaces rather than merges; an empty or missing
        // list leaves no entry at all.
        HiddenRecipes.Remove(workTable);

        if (hiddenRecipeDefNames == null || hiddenRecipeDefNames.Count == 0)
        {
            return;
        }

        HiddenRecipeState state = HiddenRecipes.GetOrCreateValue(workTable);
        for (int i = 0; i < hiddenRecipeDefNames.Count; i++)
        {
            string defName = hiddenRecipeDefNames[i];
            if (!defName.NullOrEmpty())
            {
                state.HiddenRecipeDefNames.Add(defName);
            }
        }
    }

    /// <summary>
    /// Wraps the set in a class because ConditionalWeakTable values must be reference types;
    /// GetOrCreateValue builds it with its parameterless constructor.
    /// </summary>
    private sealed class HiddenRecipeState
    {
        public readonly HashSet<string> HiddenRecipeDefNames = new HashSet<string>(System.StringComparer.Ordinal);
    }
}
