/*
 * Applies every Harmony patch in this assembly once, at game startup.
 */
using HarmonyLib;
using Verse;

namespace InterestsPatch
{
    [StaticConstructorOnStartup]
    public static class InterestsPatchStartup
    {
        static InterestsPatchStartup()
        {
            new Harmony("InterestsPatch").PatchAll();
        }
    }
}
