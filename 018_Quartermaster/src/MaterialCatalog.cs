/*
 * Lists every def that can serve as stuff, each paired with a display group taken from its first
 * stuff category, its base market value and ready-made label strings. The list is built on the
 * first read of All and then cached, so defs added to the database later are not picked up.
 * CategoryRank gives the order in which those groups are shown.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace Quartermaster;

/// <summary>
/// One row per material; Build fills Category, DisplayLabel and ValueLabel when it creates the row.
/// </summary>
public class MaterialCandidate
{
    public ThingDef Def;
    public string Category;
    public float MarketValue;
    public string DisplayLabel;
    public string ValueLabel;

    /// <summary>
    /// Uses defName when the def has no label.
    /// </summary>
    public string Label => !Def.label.NullOrEmpty() ? Def.label : Def.defName;
}

/// <summary>Every stuff-capable material in the game, with its category and market value.</summary>
public static class MaterialCatalog
{
    // A material with several stuff categories lands under the first one.
    private static readonly Dictionary<string, int> CategoryOrder = new Dictionary<string, int>
    {
        { "Metals", 0 }, { "Wood", 1 }, { "Leather", 2 }, { "Fabric", 3 }, { "Stony", 4 },
    };

    /// <summary>
    /// Null until All is first read, then holds the cached list.
    /// </summary>
    private static List<MaterialCandidate> _all;

    /// <summary>Built once, on first access.</summary>
    public static List<MaterialCandidate> All => _all ??= Build();

    /// <summary>Display order for a group; unknown categories follow the known ones, "Other" comes last.</summary>
    public static int CategoryRank(string category)
        => CategoryOrder.TryGetValue(category, out int rank) ? rank : category == "Other" ? 1000 : 500;

    /// <summary>
    /// Only the first stuff category counts: a def with categories [Woody, Stony] goes to "Wood".
    /// The five known defNames map to fixed names, other categories use their label or else their
    /// defName, and defs with no stuff categories go to "Other".
    /// </summary>
    private static string CategoryFor(ThingDef def)
    {
        List<StuffCategoryDef> cats = def.stuffProps?.categories;
        if (cats == null || cats.Count == 0) return "Other";
        StuffCategoryDef cat = cats[0];
        string label = cat.defName switch
        {
            "Metallic" => "Metals",
            "Woody" => "Wood",
            "Leathery" => "Leather",
            "Fabric" => "Fabric",
            "Stony" => "Stony",
            _ => !cat.label.NullOrEmpty() ? cat.label : cat.defName,
        };
        // An unmapped label such as "gemstones" becomes "Gemstones".
        return label.CapitalizeFirst();
    }

    private static List<MaterialCandidate> Build()
    {
        var list = new List<MaterialCandidate>();
        foreach (ThingDef def in DefDatabase<ThingDef>.AllDefsListForReading)
        {
            if (!def.IsStuff) continue;
            // A def that throws while its value or category is read is skipped and logged once per
            // def, keyed by shortHash, so one bad def does not abort the whole list.
            try
            {
                float value = def.BaseMarketValue;
                var candidate = new MaterialCandidate
                {
                    Def = def,
                    Category = CategoryFor(def),
                    MarketValue = value,
                };
                candidate.DisplayLabel = candidate.Label.CapitalizeFirst();
                // Zero or negative values show "-"; other values get one decimal, so 10 shows as
                // "10.0".
                candidate.ValueLabel = value > 0f ? value.ToString("F1") : "-";
                list.Add(candidate);
            }
            catch (System.Exception e)
            {
                Log.WarningOnce($"[Quartermaster] Skipped {def.defName} while building the material list: {e.Message}", def.shortHash);
            }
        }
        return list;
    }
}
