/*
 * Suppresses faction goodwill changes and settlement-attack relation effects when they are
 * triggered from inside WorldComponent_SRTSIncomingController. At startup, Harmony prefixes are
 * attached to two game methods. Each prefix walks the current call stack and returns false, which
 * skips the original method, whenever a frame belongs to that controller; every other caller
 * proceeds unchanged.
 */
using System;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace SRTS_NeutralArrival
{
    [StaticConstructorOnStartup]
    public static class ModMain
    {
        static ModMain()
        {
            var harmony = new Harmony("ModAuthor.SRTS.NeutralArrival");

            // Patch the core RimWorld methods that SRTS uses to strip goodwill.
            TryPatch(harmony, typeof(Faction), "TryAffectGoodwillWith", typeof(Patch_BypassSRTSHostility), "GoodwillPrefix");
            TryPatch(harmony, typeof(SettlementUtility), "AffectRelationsOnAttacked", typeof(Patch_BypassSRTSHostility), "RelationsPrefix");
        }

        private static void TryPatch(Harmony harmony, Type original, string methodName, Type patchClass, string prefixName)
        {
            var originalMethod = AccessTools.Method(original, methodName);
            var prefix = AccessTools.Method(patchClass, prefixName);
            // If either method cannot be found, the patch is silently skipped, so a renamed game
            // method leaves that patch inactive rather than failing at load.
            if (originalMethod != null && prefix != null)
            {
                harmony.Patch(originalMethod, prefix: new HarmonyMethod(prefix));
            }
        }
    }

    public static class Patch_BypassSRTSHostility
    {
        public static bool GoodwillPrefix(MethodBase __originalMethod)
        {
            return IsFromSRTSController();
        }

        public static bool RelationsPrefix(MethodBase __originalMethod)
        {
            return IsFromSRTSController();
        }

        private static bool IsFromSRTSController()
        {
            var frames = new System.Diagnostics.StackTrace().GetFrames();
            if (frames != null)
            {
                foreach (var frame in frames)
                {
                    var method = frame.GetMethod();
                    // Matching uses only the simple type name, so a class with that name in any
                    // namespace counts.
                    if (method != null && method.DeclaringType != null && method.DeclaringType.Name == "WorldComponent_SRTSIncomingController")
                    {
                        return false; // Skip the original method
                    }
                }
            }
            // No controller frame was found, so the original method runs as normal.
            return true;
        }
    }
}
