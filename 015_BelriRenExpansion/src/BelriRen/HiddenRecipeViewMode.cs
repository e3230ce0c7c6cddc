using System.Runtime.CompilerServices;
using BelriRenExpansion.Storage;
using RimWorld;

namespace BelriRenExpansion.BelriRen;

/// <summary>
/// Per table, whether its list shows the hidden recipes instead of the visible ones.
/// </summary>
internal static class HiddenRecipeViewMode
{
    private static readonly ConditionalWeakTable<Building_WorkTable, object> ShowingHidden = new ConditionalWeakTable<Building_WorkTable, object>();

    public static bool ShowingHiddenRecipes(Building_WorkTable workTable)
    {
        return workTable != null && ShowingHidden.TryGetValue(workTable, out _);
    }

    public static void Toggle(Building_WorkTable workTable)
    {
        if (workTable == null)
        {
            return;
        }

        if (!ShowingHidden.Remove(workTable))
        {
            ShowingHidden.Add(workTable, null);
        }

        HiddenRecipeStore.RefreshBelriRen();
    }

    /// <summary>
    /// Leaves the hidden view of a table that has nothing hidden any more; the caches are refreshed
    /// only when the mode really changes.
    /// </summary>
    public static void HandleHiddenStateChanged(Building_WorkTable workTable)
    {
        if (!ShowingHiddenRecipes(workTable) || HiddenRecipeStore.AnyHidden(workTable))
        {
            return;
        }

        ShowingHidden.Remove(workTable);
        HiddenRecipeStore.RefreshBelriRen();
    }
}
