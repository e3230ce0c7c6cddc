/*
 * Mod entry point: the constructor applies every Harmony patch in the assembly, loads Settings
 * into the static field the patch reads, and writes it straight back. The settings screen
 * delegates drawing to that same object.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace BraveVio;

public class MentalManagementMod : Mod
{
    public static Dialog_Options optionsWindow;
    public static Settings Settings;

    public MentalManagementMod(ModContentPack content) : base(content)
    {
        var harmony = new Harmony("Zendaza.BraveVio");
        harmony.PatchAll();

        Settings = GetSettings<Settings>();
        Settings.Write();
    }

    public override string SettingsCategory()
    {
        return "BraveVio";
    }

    public override void DoSettingsWindowContents(Rect canvas)
    {
        Settings.DoWindowContents(canvas);
    }
}
