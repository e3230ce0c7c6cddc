/*
 * Collects every apparel and weapon def into ExclusionCandidate rows, with display and sort data
 * and the reasons automatic detectors flagged them. Build first maps product defNames to a
 * crafting bench label. It then fills each candidate's category, key stat, bench and tags, runs
 * RunDetectors, and precomputes its display strings. A def that throws while being built is logged
 * and left out. The result is sorted by mod name, then label, and cached in Candidates after the
 * first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace Quartermaster;

// One row in the exclusion list: an apparel or weapon def from the current load,
// with everything needed to show/sort/filter it and why it was flagged.
public class ExclusionCandidate
{
    public ThingDef Def;
    public bool IsWeapon;
    public bool IsRanged;
    public string ModName;
    /// <summary>
    /// Numeric value used for sorting: weapon DPS for weapons and sharp armor rating for apparel.
    /// </summary>
    public float KeyStatValue;
    public string KeyStatLabel;      // already formatted, e.g. "DPSA 845.0" or "Sharp 28%"
    public string TypeCategory;      // "Melee"/"Ranged"/"Thrown"/"Head"/"Body"/"Legs"/"Accessories"
    public string BenchLabel;        // crafting bench label, "" if unknown
    /// <summary>
    /// A deduplicated union of weapon class defNames, weapon tags, apparel tags and trade tags.
    /// </summary>
    public List<string> ClassTags = new List<string>();
    /// <summary>
    /// One entry per detector hit with a readable detail; an empty list means the def was not
    /// flagged.
    /// </summary>
    public List<(ExclusionDetector Detector, string Detail)> Hits = new List<(ExclusionDetector, string)>();

    /// <summary>
    /// Falls back to defName when the def has no label.
    /// </summary>
    public string Label => !Def.label.NullOrEmpty() ? Def.label : Def.defName;
    public string DisplayLabel;      // = Label.CapitalizeFirst(), computed once
    public string ReasonSummary;     // Hits' Detail values joined, computed once

    public bool MatchedBy(ExclusionDetector d) => Hits.Any(h => h.Detector == d);
}

// Builds the list of exclusion candidates and runs the automatic detectors on them.
public static class ExclusionDetectors
{
    static List<ExclusionCandidate> _candidates;
    /// <summary>
    /// Built on first access and then reused; nothing shown here clears the cache.
    /// </summary>
    public static List<ExclusionCandidate> Candidates => _candidates ??= Build();

    /// <summary>
    /// Class names also match "heavy" and "mech", while tags are checked only against the four size
    /// words.
    /// </summary>
    static readonly string[] ClassTokens = { "warcasket", "exosuit", "titan", "giant", "heavy", "mech" };
    static readonly string[] TagTokens = { "warcasket", "exosuit", "titan", "giant" };
    /// <summary>
    /// Names listed here are skipped before matching, so "RangedHeavy" is not flagged for
    /// containing "heavy"; the comparison ignores case.
    /// </summary>
    static readonly HashSet<string> BenignClassTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "RangedHeavy" };

    static Dictionary<string, string> BuildBenchMap()
    {
        // Maps each recipe to the first def whose recipes list contains it; this is the fallback
        // when a recipe names no users.
        Dictionary<RecipeDef, ThingDef> defaultBenchForRecipe = new Dictionary<RecipeDef, ThingDef>();
        foreach (ThingDef td in DefDatabase<ThingDef>.AllDefsListForReading)
            if (td.recipes != null)
                foreach (RecipeDef rd in td.recipes)
                    if (!defaultBenchForRecipe.ContainsKey(rd))
                        defaultBenchForRecipe[rd] = td;
        Dictionary<string, string> result = new Dictionary<string, string>();
        foreach (RecipeDef rd in DefDatabase<RecipeDef>.AllDefsListForReading)
        {
            ThingDef prod = rd.ProducedThingDef;
            // The first recipe that produces a def decides its bench, and later recipes for the
            // same product are ignored.
            if (prod == null || result.ContainsKey(prod.defName)) continue;
            // An empty recipeUsers gives null from FirstOrDefault, so the fallback map is used
            // then too.
            ThingDef bench = rd.recipeUsers?.FirstOrDefault() ?? (defaultBenchForRecipe.TryGetValue(rd, out ThingDef d) ? d : null);
            if (bench != null)
                result[prod.defName] = bench.LabelCap;
        }
        return result;
    }

    static List<ExclusionCandidate> Build()
    {
        Dictionary<string, string> benchMap = BuildBenchMap();
        List<ExclusionCandidate> list = new List<ExclusionCandidate>();
        foreach (ThingDef td in DefDatabase<ThingDef>.AllDefsListForReading)
        {
            bool isApparel = td.IsApparel;
            bool isWeapon = td.IsWeapon;
            // Defs that are neither apparel nor weapons never become candidates.
            if (!isApparel && !isWeapon) continue;

            try
            {
                ExclusionCandidate c = new ExclusionCandidate
                {
                    Def = td,
                    IsWeapon = isWeapon,
                    ModName = td.modContentPack?.Name ?? "Core"
                };

                if (isWeapon)
                {
                    c.IsRanged = td.IsRangedWeapon;
                    bool isThrown = ArmorEvaluator.IsThrownWeapon(td);
                    // Thrown takes precedence over ranged, so a thrown ranged weapon is listed as
                    // "Thrown".
                    c.TypeCategory = isThrown ? "Thrown" : (c.IsRanged ? "Ranged" : "Melee");
                    float dps = ArmorEvaluator.DisplayWeaponDps(td, c.IsRanged);
                    c.KeyStatValue = dps;
                    // Zero or negative DPS is shown as "-", though KeyStatValue still keeps the
                    // number for sorting.
                    c.KeyStatLabel = dps > 0f
                        ? (c.IsRanged ? $"DPSA {dps:F1}" : $"DPS {dps:F1}")
                        : "-";
                }
                else
                {
                    c.TypeCategory = SectionForApparel(td);
                    // Apparel made from stuff is rated with its default stuff; other apparel is
                    // rated with no stuff.
                    ThingDef stuff = td.MadeFromStuff ? GenStuff.DefaultStuffFor(td) : null;
                    float sharp = td.GetStatValueAbstract(StatDefOf.ArmorRating_Sharp, stuff);
                    c.KeyStatValue = sharp;
                    c.KeyStatLabel = "Sharp " + sharp.ToStringPercent("F0");
                }

                benchMap.TryGetValue(td.defName, out string bench);
                // Defs with no known bench get an empty string rather than null.
                c.BenchLabel = bench ?? "";

                if (td.weaponClasses != null)
                    c.ClassTags.AddRange(td.weaponClasses.Select(w => w.defName));
                if (td.weaponTags != null)
                    c.ClassTags.AddRange(td.weaponTags);
                if (td.apparel?.tags != null)
                    c.ClassTags.AddRange(td.apparel.tags);
                if (td.tradeTags != null)
                    c.ClassTags.AddRange(td.tradeTags);
                c.ClassTags = c.ClassTags.Distinct().ToList();

                // The detectors read the Def directly and do not use ClassTags.
                RunDetectors(c);
                c.DisplayLabel = c.Label.CapitalizeFirst();
                c.ReasonSummary = c.Hits.Count > 0
                    ? string.Join(", ", c.Hits.Select(h => h.Detail))
                    : "";
                list.Add(c);
            }
            catch (Exception ex)
            {
                // Logged once per def's shortHash, so repeated failures of the same def do not
                // flood the log.
                Log.WarningOnce($"[Quartermaster] Skipped {td.defName} while building the exclusion list: {ex.Message}",
                    td.shortHash);
            }
        }
        return list.OrderBy(c => c.ModName).ThenBy(c => c.Label).ToList();
    }

    static void RunDetectors(ExclusionCandidate c)
    {
        // "HeavyWeapon" mod extension (VEF).
        if (c.Def.modExtensions != null)
            foreach (DefModExtension ext in c.Def.modExtensions)
            {
                // The extension is matched by type name and read through reflection, so the code
                // needs no compile-time reference to that type.
                Type t = ext.GetType();
                if (t.Name != "HeavyWeapon") continue;
                System.Reflection.FieldInfo isHeavyField = t.GetField("isHeavy");
                // A HeavyWeapon extension with no isHeavy field counts as heavy; when the field
                // exists, it must hold a bool true.
                bool heavy = isHeavyField == null || (isHeavyField.GetValue(ext) is bool isHeavy && isHeavy);
                // The break stops after the first heavy extension; the keyword scans still run
                // afterwards.
                if (heavy) { c.Hits.Add((ExclusionDetector.HeavyWeaponExt, "Heavy weapon (VEF)")); break; }
            }

        // A class match returns early and skips the tag scan, so a def gets at most one keyword
        // hit and at most two hits in all.
        string hit = FirstMatch(c.Def.weaponClasses?.Select(w => w.defName).Where(n => !BenignClassTags.Contains(n)), ClassTokens);
        if (hit != null) { c.Hits.Add((ExclusionDetector.KeywordScan, $"class: {hit}")); return; }

        // Tags are rebuilt from the Def and checked only against the narrower TagTokens.
        List<string> tags = new List<string>();
        if (c.Def.weaponTags != null) tags.AddRange(c.Def.weaponTags);
        if (c.Def.apparel?.tags != null) tags.AddRange(c.Def.apparel.tags);
        if (c.Def.tradeTags != null) tags.AddRange(c.Def.tradeTags);
        // For example, a tag "TitanArmor" lowers to "titanarmor", which contains "titan", so the
        // detail reads "tag: TitanArmor".
        string hitTag = FirstMatch(tags.Where(t => !BenignClassTags.Contains(t)), TagTokens);
        if (hitTag != null) c.Hits.Add((ExclusionDetector.KeywordScan, $"tag: {hitTag}"));
    }

    static string FirstMatch(IEnumerable<string> values, string[] tokens)
    {
        // Null arrives here when the def has no weapon classes, because the ?. chain yields null.
        if (values == null) return null;
        foreach (string v in values)
        {
            if (v == null) continue;
            // The match is a case-insensitive substring check; the value is returned in its
            // original case for the detail text.
            string lower = v.ToLowerInvariant();
            foreach (string tok in tokens)
                if (lower.Contains(tok)) return v;
        }
        return null;
    }

    static string SectionForApparel(ThingDef td)
    {
        List<BodyPartGroupDef> groups = td.apparel?.bodyPartGroups;
        // Apparel with no body part groups counts as an accessory.
        if (groups == null || groups.Count == 0) return "Accessories";
        bool head = false, body = false, legs = false;
        foreach (BodyPartGroupDef g in groups)
        {
            // Ranks 0–5 are head, 6–9 body and 10–11 legs; unknown groups rank 50 and set no flag.
            int pri = Pri(g.defName);
            if (pri <= 5) head = true;
            else if (pri <= 9) body = true;
            else if (pri <= 11) legs = true;
        }
        // Body beats legs, which beats head: Torso plus Legs gives "Body", UpperHead plus Eyes
        // gives "Head", and only unknown groups gives "Accessories".
        if (body) return "Body";
        if (legs) return "Legs";
        if (head) return "Head";
        return "Accessories";
    }

    static int Pri(string defName) => defName switch
    {
        "FullHead" => 0,
        "UpperHead" => 1,
        "Eyes" => 2,
        "Ears" => 3,
        "Teeth" => 4,
        "Neck" => 5,
        "Shoulders" => 6,
        "Torso" => 7,
        "Arms" => 8,
        "Hands" => 9,
        "Legs" => 10,
        "Feet" => 11,
        _ => 50
    };
}
