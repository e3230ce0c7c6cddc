/*
 * Keeps game-wide recipe hiding: one set of recipe defNames per workbench def for the
 * workbench-type scope, and one flat set for the everywhere scope. Both live on the running game
 * and are saved with it. Callers reach the component through Current and then use the Is, Any and
 * Set methods; the two private collections are its only state. On save, the per-type map is
 * flattened into "workbench|recipe" strings and the everywhere set is copied to a list. On load,
 * both lists are parsed back and replace the current contents. Sets that become empty are dropped,
 * so no empty entries are kept or saved.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace BelriRenExpansion;

public class BelriRenExpansionGameComponent : GameComponent
{
    private const string WorkbenchTypePairsScribeKey = "BelriRenExpansion_HiddenRecipeWorkbenchTypePairs";
    private const string EverywhereScribeKey = "BelriRenExpansion_HiddenRecipesEverywhere";
    /// <summary>
    /// Joins a workbench defName and a recipe defName into one saved string, for example
    /// "Bench|Recipe".
    /// </summary>
    private const char PairSeparator = '|';

    /// <summary>
    /// Maps a workbench defName to the recipe defNames hidden on every bench of that def; an entry
    /// exists only while its set is non-empty.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> hiddenByWorkbenchType = new Dictionary<string, HashSet<string>>();
    private readonly HashSet<string> hiddenEverywhere = new HashSet<string>(System.StringComparer.Ordinal);

    /// <summary>
    /// RimWorld builds game components through this constructor; the game argument is not kept.
    /// </summary>
    public BelriRenExpansionGameComponent(Game game)
    {
    }

    public static BelriRenExpansionGameComponent Current
    {
        get
        {
            // Returns null while no game is loaded, which is why callers use ?. and compare the
            // result with true.
            return Verse.Current.Game?.GetComponent<BelriRenExpansionGameComponent>();
        }
    }

    public override void ExposeData()
    {
        List<string> pairs = null;
        List<string> everywhere = null;

        // The lists are filled from the sets only when saving; in the other modes they start null
        // and Look fills them while loading.
        if (Scribe.mode == LoadSaveMode.Saving)
        {
            pairs = BuildWorkbenchTypePairs();
            everywhere = new List<string>(hiddenEverywhere);
        }

        Scribe_Collections.Look(ref pairs, WorkbenchTypePairsScribeKey, LookMode.Value);
        Scribe_Collections.Look(ref everywhere, EverywhereScribeKey, LookMode.Value);

        // Rebuilding waits for LoadingVars, the pass in which Look has filled the lists from the
        // save.
        if (Scribe.mode == LoadSaveMode.LoadingVars)
        {
            LoadWorkbenchTypePairs(pairs);
            LoadEverywhere(everywhere);
        }
    }

    public bool IsHiddenForWorkbenchType(string workbenchDefName, string recipeDefName)
    {
        return workbenchDefName != null
            && recipeDefName != null
            && hiddenByWorkbenchType.TryGetValue(workbenchDefName, out HashSet<string> hidden)
            && hidden.Contains(recipeDefName);
    }

    public bool IsHiddenEverywhere(string recipeDefName)
    {
        return recipeDefName != null && hiddenEverywhere.Contains(recipeDefName);
    }

    public bool AnyHiddenForWorkbenchType(string workbenchDefName)
    {
        return workbenchDefName != null
            && hiddenByWorkbenchType.TryGetValue(workbenchDefName, out HashSet<string> hidden)
            && hidden.Count > 0;
    }

    /// <summary>
    /// Unlike the per-type check, this looks only at recipes the given bench can make, so it
    /// returns true only if one of that bench's own recipes is hidden everywhere. The empty-set
    /// test skips the scan when nothing is hidden at all.
    /// </summary>
    public bool AnyHiddenEverywhereFor(Building_WorkTable workTable)
    {
        if (workTable == null || hiddenEverywhere.Count == 0)
        {
            return false;
        }

        List<RecipeDef> recipes = workTable.def?.AllRecipes;
        if (recipes == null)
        {
            return false;
        }

        for (int i = 0; i < recipes.Count; i++)
        {
            string defName = recipes[i]?.defName;
            if (defName != null && hiddenEverywhere.Contains(defName))
            {
                return true;
            }
        }

        return false;
    }

    public void SetHiddenForWorkbenchType(string workbenchDefName, string recipeDefName, bool hidden)
    {
        // Null or empty names are ignored; loading goes through this method too, so such entries
        // are also dropped from saves.
        if (workbenchDefName.NullOrEmpty() || recipeDefName.NullOrEmpty())
        {
            return;
        }

        if (hidden)
        {
            GetOrCreateWorkbenchTypeSet(workbenchDefName).Add(recipeDefName);
        }
        else
        {
            RemoveFromWorkbenchTypeSet(workbenchDefName, recipeDefName);
        }
    }

    public void SetHiddenEverywhere(string recipeDefName, bool hidden)
    {
        if (recipeDefName.NullOrEmpty())
        {
            return;
        }

        if (hidden)
        {
            hiddenEverywhere.Add(recipeDefName);
        }
        else
        {
            hiddenEverywhere.Remove(recipeDefName);
        }
    }

    private HashSet<string> GetOrCreateWorkbenchTypeSet(string workbenchDefName)
    {
        if (!hiddenByWorkbenchType.TryGetValue(workbenchDefName, out HashSet<string> hidden))
        {
            hidden = new HashSet<string>(System.StringComparer.Ordinal);
            hiddenByWorkbenchType[workbenchDefName] = hidden;
        }

        return hidden;
    }

    private void RemoveFromWorkbenchTypeSet(string workbenchDefName, string recipeDefName)
    {
        if (!hiddenByWorkbenchType.TryGetValue(workbenchDefName, out HashSet<string> hidden))
        {
            return;
        }

        hidden.Remove(recipeDefName);
        // Drops the emptied set so the map never holds empty entries and saving writes nothing for
        // that workbench.
        if (hidden.Count == 0)
        {
            hiddenByWorkbenchType.Remove(workbenchDefName);
        }
    }

    private List<string> BuildWorkbenchTypePairs()
    {
        // Counts every pair first so the list is allocated once at its final size.
        int total = 0;
        foreach (HashSet<string> recipes in hiddenByWorkbenchType.Values)
        {
            total += recipes.Count;
        }

        List<string> pairs = new List<string>(total);
        foreach (KeyValuePair<string, HashSet<string>> entry in hiddenByWorkbenchType)
        {
            foreach (string recipeDefName in entry.Value)
            {
                pairs.Add(entry.Key + PairSeparator + recipeDefName);
            }
        }

        return pairs;
    }

    private void LoadWorkbenchTypePairs(List<string> pairs)
    {
        // Clears before reading so the map holds exactly what was saved; a save without this key
        // leaves it empty.
        hiddenByWorkbenchType.Clear();
        if (pairs == null)
        {
            return;
        }

        for (int i = 0; i < pairs.Count; i++)
        {
            string pair = pairs[i];
            if (pair.NullOrEmpty())
            {
                continue;
            }

            // Splits at the first separator, and both sides must be non-empty: "Bench|Recipe" has
            // it at index 5 of length 12 and is kept, while "|Recipe" (index 0) and "Bench|"
            // (index 5, not below 5) are skipped. Anything after the first separator, further
            // separators included, becomes the recipe name.
            int separator = pair.IndexOf(PairSeparator);
            if (separator <= 0 || separator >= pair.Length - 1)
            {
                continue;
            }

            string workbenchDefName = pair.Substring(0, separator);
            string recipeDefName = pair.Substring(separator + 1);
            SetHiddenForWorkbenchType(workbenchDefName, recipeDefName, true);
        }
    }

    private void LoadEverywhere(List<string> hiddenRecipeDefNames)
    {
        // Replaces the set wholesale in the same way, keeping only non-empty names.
        hiddenEverywhere.Clear();
        if (hiddenRecipeDefNames == null)
        {
            return;
        }

        for (int i = 0; i < hiddenRecipeDefNames.Count; i++)
        {
            string recipeDefName = hiddenRecipeDefNames[i];
            if (!recipeDefName.NullOrEmpty())
            {
                hiddenEverywhere.Add(recipeDefName);
            }
        }
    }
}
