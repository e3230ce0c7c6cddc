/*
 * Excluded defNames are held in a HashSet, built lazily from saved settings on first use. Lookups
 * accept a string or a ThingDef and treat null as not excluded. Changes are written back to
 * settings and saved only when the set actually changed. SetExcluded applies a whole batch of
 * names with at most one save.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace Quartermaster;
    // User-managed list of apparel/weapon defNames the optimizer must never consider,
    // persisted in the mod settings.
public static class ExclusionManager
{
    static HashSet<string> _set;

    static HashSet<string> Set => _set ??= new HashSet<string>(QuartermasterMod.Settings?.excludedDefNames ?? new List<string>());

    public static int Count => Set.Count;

    /// <summary>
    /// Returns a new list per call, so it is a snapshot rather than a live view.
    /// </summary>
    public static IReadOnlyCollection<string> Excluded => Set.ToList();

    public static bool IsExcluded(string defName) => defName != null && Set.Contains(defName);

    public static bool IsExcluded(ThingDef def) => def != null && Set.Contains(def.defName);

    public static void Exclude(string defName)
    {
        if (defName != null && Set.Add(defName))
            Persist();
    }

    public static void Include(string defName)
    {
        if (defName != null && Set.Remove(defName))
            Persist();
    }

    public static void SetExcluded(IEnumerable<string> defNames, bool excluded)
    {
        if (defNames == null) return;
        bool changed = false;
        foreach (string defName in defNames)
        {
            if (defName == null) continue;
            // `|=` does not short-circuit, so Add or Remove runs for every name; null names are
            // skipped, and a single save follows if anything changed.
            changed |= excluded ? Set.Add(defName) : Set.Remove(defName);
        }
        if (changed)
            Persist();
    }

    public static void ClearAll()
    {
        if (Set.Count == 0) return;
        Set.Clear();
        Persist();
    }

    static void Persist()
    {
        QuartermasterSettings settings = QuartermasterMod.Settings;
        // Without loaded settings the change is kept only in memory for this session.
        if (settings == null) return;
        settings.excludedDefNames = Set.ToList();
        QuartermasterMod.Save();
    }
}
