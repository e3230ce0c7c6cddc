/*
 * Copies alien trait and gene entries out of external objects by field name through Traverse, and
 * holds the mod's saved settings. ModOption loads the settings once and exposes them through a
 * static accessor.
 */
using System.Collections.Generic;
using RimWorld;
using RimWorld.Planet;
using Verse;
using HarmonyLib;

namespace solleTec;

internal class AlienTraitEntry
{
    internal TraitDef traitDef;
    internal int degree;
    internal float chance = 100f;
    internal float commonalityMale = -1f,commonalityFemale = -1f;

    internal AlienTraitEntry(Traverse alienTraitEntry)
    {
        int degreeFromDef = 0, degreeFromField = 0;

        Traverse defTraverse;
        object defValue = alienTraitEntry.Field("defName").GetValue<object>();
        if (defValue != null)
        {
            defTraverse = Traverse.Create(defValue);
            traitDef = defTraverse.Field("def").GetValue<TraitDef>();
            degreeFromDef = defTraverse.Field("degree").GetValue<int>();
        }

        degreeFromField = alienTraitEntry.Field("degree").GetValue<int>();
        // A nonzero degree from the nested defName object wins; otherwise the entry's own field is
        // used. Nested 2 and own 1 gives 2; nested 0 and own 1 gives 1.
        if (degreeFromDef !=0) degree = degreeFromDef; else degree = degreeFromField;

        chance = alienTraitEntry.Field("chance").GetValue<float>();
        commonalityMale = alienTraitEntry.Field("commonalityMale").GetValue<float>();
        commonalityFemale = alienTraitEntry.Field("commonalityFemale").GetValue<float>();
    }
}

internal class AlienGeneEntry
{
    internal GeneDef geneDef;
    internal int degree;
    internal float chance = 100f;
    internal float commonalityMale = -1f, commonalityFemale = -1f;

    internal AlienGeneEntry(Traverse alienGeneEntry)
    {
        // Unlike traits, defName is read directly as a GeneDef, with no nested def/degree object.
        geneDef = alienGeneEntry.Field("defName").GetValue<GeneDef>();
        degree = alienGeneEntry.Field("degree").GetValue<int>();
        chance = alienGeneEntry.Field("chance").GetValue<float>();
        commonalityMale = alienGeneEntry.Field("commonalityMale").GetValue<float>();
        commonalityFemale = alienGeneEntry.Field("commonalityFemale").GetValue<float>();
    }
}


/// <summary>
/// Inside this namespace, an unqualified ModSettings means this class, not Verse.ModSettings.
/// </summary>
public class ModSettings : Verse.ModSettings
{
    internal HashSet<string> defs = new();

    public override void ExposeData() // mandatory implement method to save data
    {
        base.ExposeData();
        Scribe_Collections.Look(ref defs, "defs", LookMode.Value);
    }
}

public class ModOption : Mod
{
    private static ModSettings settingsStatic;
    private ModSettings settings;
    public ModOption(ModContentPack content) : base(content)
    {
        // The constructor stores the settings in a static field so GetSettings can return them
        // without the Mod instance; before that, it returns null.
        settingsStatic = Settings;
    }
    internal static ModSettings GetSettings()
    {
        return settingsStatic;
    }
    private ModSettings Settings
    {
        get { return settings ??= GetSettings<ModSettings>(); }
    }

}
