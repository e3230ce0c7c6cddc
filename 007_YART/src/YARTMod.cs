/*
 * Sets up the mod by loading its saved settings and applying every Harmony patch in this assembly.
 * It also hands the settings window to the settings object.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace YART
{
    public partial class YARTMod : Mod
    {
        public YARTMod(ModContentPack content) : base(content)
        {
            _settings = GetSettings<YARTModSettings>();
            // The Harmony ID tags these patches so they can be told apart from patches made by
            // other mods.
            Harmony harmony = new Harmony("modauthor.yart");
            harmony.PatchAll();
            Log.Message("[YART] Patched!");
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            base.DoSettingsWindowContents(inRect);
            _settings.DoSettingsWindowContents(inRect);
        }
    }
}
