/*
 * Compares the stats of exactly two recipe selections. It pairs each stat with its counterpart
 * through FindSame and calls Compare on every matched pair. A failure message is shown unless
 * silent is set.
 */
using Verse;
using Verse.Sound;
using RimWorld;
using HarmonyLib;

namespace BelriRen;

public static class RecipeComparator
{
    public static void TryCompareSelections(bool silent)
    {
        // Any other number of selections does nothing, and no message is shown.
        if (TabBillsDrawer.Selections.Count == 2)
        {
            if (!CompareRecipes(TabBillsDrawer.Selections[0], TabBillsDrawer.Selections[1]) && !silent)
            {
                Messages.Message("CompareRecipesFail".Translate(), MessageTypeDefOf.RejectInput, false);
                SoundDefOf.Click.PlayOneShotOnCamera();
            }
        }
    }

    public static bool CompareRecipes(RecipeSelection A, RecipeSelection B)
    {
        // The caches are rebuilt with each selection's own material before they are read.
        A.RefreshStatCache(A.material);
        B.RefreshStatCache(B.material);

        var statCacheA = A.statCache;
        var statCacheB = B.statCache;
        if (statCacheA == null || statCacheB == null)
            return false;

        var atLeastOneSimilar = false;
        foreach (var statA in statCacheA.AllStats)
        {
            var statB = statCacheB.FindSame(statA);
            if (statB != null)
            {
                atLeastOneSimilar = true;
                statA.Compare(statB);
            }
        }

        // This is false when either cache is null or when no stat of A has a counterpart in B.
        return atLeastOneSimilar;
    }
}
