/*
 * Runs once at game startup, applying all Harmony patches in this assembly and then logging that
 * initialization finished.
 */
using HarmonyLib;
using Verse;

namespace MIFB {
    [StaticConstructorOnStartup]
    public static class MIFBMod {
        static MIFBMod() {
            Harmony harmony = new Harmony("belrira.moreinjuries.organbridge");
            harmony.PatchAll();
            Log.Message("[MIFB] More Injuries: Organ Failure Bridge initialized.");
        }
    }
}
