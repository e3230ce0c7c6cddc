/*
 * Replaces the passion factor PawnsData computes with the learn rate factor InterestBase gives for
 * the same passion.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using DInterests;
using AutoPriorities;
using UnityEngine;


namespace InterestsPatch
{
    [HarmonyPatch(typeof(PawnsData), "PassionFactor")]
    public static class PawnsData_PassionFactor
    {
        static bool Prefix(ref float __result,  Passion passion)
        {
            __result = InterestBase.LearnRateFactor(passion);
            // Returning false makes Harmony skip the original method, so this result is used.
            return false; 
        }
    }

    
}
