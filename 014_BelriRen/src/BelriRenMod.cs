/*
 * Mod entry point. Construction stores the instance, loads the settings, applies every Harmony
 * patch in this assembly and then runs the detection patches for other mods. The settings window
 * is drawn by the Settings class.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace BelriRen;

public class BelriRenMod : Mod
{
    public static BelriRenMod instance;
    public static Harmony harmonyInstance;
    static Settings settings;

    public BelriRenMod(ModContentPack content) : base(content)
    {
        instance = this;
        settings = GetSettings<Settings>();

        harmonyInstance = new Harmony("Zenveza.BelriRen");
        harmonyInstance.PatchAll();

        ModIntegration.DoPatches(harmonyInstance);
    }

    public override string SettingsCategory() => "BelriRen";

    public override void DoSettingsWindowContents(Rect inRect) => settings.DoWindowContents(inRect);
}
