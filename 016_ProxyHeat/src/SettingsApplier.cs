/*
 * Calls ApplySettings once at game startup, when Verse runs static constructors marked with
 * StaticConstructorOnStartup.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace ProxyHeat
{
    [StaticConstructorOnStartup]
    internal static class SettingsApplier
    {
        static SettingsApplier()
        {
            ApplySettings();
        }

        public static void ApplySettings()
        {
        }
    }
}
