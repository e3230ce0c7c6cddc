/*
 * Applies optional Harmony transpilers to the ticking of Rimefeller's crude cracker and refinery,
 * and shows the toggles that choose them in the mod settings window. The constructor loads the
 * saved settings once. It then patches only the components whose flag is set. A checkbox changed
 * in the window therefore leaves this session's patches as they are, and the new value is read on
 * the next construction.
 */
using HarmonyLib;
using Rimefeller;
using System.Reflection.Emit;
using UnityEngine;
using Verse;

namespace Rimefeller_UnmannedPatch
{
    [StaticConstructorOnStartup]
    public class HarmonyPatchInit : Mod
    {
        private RimefellerPatchModSettings RimefellerPatchModSettings;

        public HarmonyPatchInit(ModContentPack modContent) : base(modContent)
        {
            var harmony = new Harmony("zenritix.mods.RimefellerUnmannedPatch");
            // This must run before the flag checks below, which need the loaded values rather than
            // the field defaults.
            RimefellerPatchModSettings = GetSettings<RimefellerPatchModSettings>();

            // Cruder Cracker
            if (RimefellerPatchModSettings.UnmannedCrudeCracker)
            {
                Log.Message("[Rimefeller Patch] Patching Rimefeller Crude Cracker...");
                // The transpiler is found by its name on RimefellerHarmonyILPatches, so renaming
                // that method there breaks this patch.
                harmony.Patch(AccessTools.Method(typeof(CompCrudeCracker), "CompTick"), transpiler: new HarmonyMethod(typeof(RimefellerHarmonyILPatches), "CrudeCrackerPatch"));
            }

            // Refiney Unmanned Patch 
            if (RimefellerPatchModSettings.UnmannedRefiney)
            {
                Log.Message("[Rimefeller Patch] Patching Rimefeller Refiney...");
                harmony.Patch(AccessTools.Method(typeof(CompRefinery), "CompTick"), transpiler: new HarmonyMethod(typeof(RimefellerHarmonyILPatches), "RefineryPatch"));
            }
        }

        public override string SettingsCategory()
        {
            return "RimefellerUnmannedPatchesTitle".Translate();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var SettingsHandle = new Listing_Standard();
            SettingsHandle.Begin(inRect);
            // Passing the field by ref lets the checkbox write straight into the same settings
            // object the constructor read.
            SettingsHandle.CheckboxLabeled("RimefellerCruderCrackerUnmannedPatch".Translate(), ref RimefellerPatchModSettings.UnmannedCrudeCracker, "RimefellerCruderCrackerUnmannedPatchTooltip".Translate());
            SettingsHandle.CheckboxLabeled("RimefellerRefineyUnmannedPatch".Translate(), ref RimefellerPatchModSettings.UnmannedRefiney, "RimefellerRefineyUnmannedPatchTooltip".Translate());
            SettingsHandle.End();

            base.DoSettingsWindowContents(inRect);
        }
    }
}
