/*
 * Pinned armor defNames are held in a HashSet, built lazily from the saved settings on first
 * access. Each call that really changes the set writes the whole set back to settings and saves;
 * calls that change nothing skip the save.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace Quartermaster;
    // User-managed "must include this armor" list of defNames, persisted in the
    // mod settings.
public static class EnforcementManager
{
    static HashSet<string> _set;

    /// <summary>
    /// If settings are not loaded at first access, the set starts empty and stays cached in the
    /// static field.
    /// </summary>
    static HashSet<string> Set => _set ??= new HashSet<string>(QuartermasterMod.Settings?.enforcedDefNames ?? new List<string>());

    public static int Count => Set.Count;

    /// <summary>
    /// Builds a new list on each call, so callers get a snapshot and cannot change the set through
    /// it.
    /// </summary>
    public static IReadOnlyCollection<string> Enforced => Set.ToList();

    public static bool IsEnforced(string defName) => defName != null && Set.Contains(defName);

    public static bool IsEnforced(ThingDef def) => def != null && Set.Contains(def.defName);

    public static void Enforce(string defName)
    {
        if (defName != null && Set.Add(defName))
            Persist();
    }

    public static void Unenforce(string defName)
    {
        if (defName != null && Set.Remove(defName))
            Persist();
    }

    public static void SetEnforced(string defName, bool enforced)
    {
        if (defName == null) return;
        // Add and Remove report whether the set changed, so pinning a def that is already pinned
        // does not save again.
        if (enforced ? Set.Add(defName) : Set.Remove(defName))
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
        // Without settings the change stays in memory only.
        if (settings == null) return;
        settings.enforcedDefNames = Set.ToList();
        QuartermasterMod.Save();
    }
}
