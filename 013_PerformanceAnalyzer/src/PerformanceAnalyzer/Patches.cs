/*
 * Times building updates and counts state switches through Harmony patches, and collects the
 * totals in a static dictionary keyed by the runtime type name. Each prefix starts a stopwatch.
 * The matching postfix stops it and adds the elapsed milliseconds to that type's Runtime.
 * TypePatchInformation is a struct, so every postfix gets a copy from GetPatchInformation, changes
 * it, and writes it back into PatchData. The plugin's OnGUI reads the same dictionary to display
 * the results.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace PerformanceAnalyzer;

/// <summary>
/// Per-instance record, stored in BuildingToStateMap under the Unity instance ID.
/// </summary>
public struct PatchState
{
    public double Runtime;
    public int RenderedCount;
}

public struct TypePatchInformation
{
    public double Runtime;
    public int Changes;

    /// <summary>
    /// The dictionary is a reference type, so entries added through a copied struct also appear in
    /// the copy stored in PatchData.
    /// </summary>
    public Dictionary<int, PatchState> BuildingToStateMap;
}

public static class PerformanceData
{
    /// <summary>
    /// Keyed by the short type name, so types with the same name in different namespaces share one
    /// entry.
    /// </summary>
    public static Dictionary<string, TypePatchInformation> PatchData = [];
}

public static class Patches
{
    /// <summary>
    /// Returns a copy of the entry for the instance's runtime type. If none exists yet, a zeroed
    /// entry is stored first. Callers must write their changes back.
    /// </summary>
    private static TypePatchInformation GetPatchInformation(object __instance)
    {
        var type = __instance.GetType();

        if (!PerformanceData.PatchData.TryGetValue(type.Name, out TypePatchInformation value))
        {
            value = (new TypePatchInformation
            {
                Runtime = 0.0,
                Changes = 0,

                BuildingToStateMap = [],
            });

            PerformanceData.PatchData[type.Name] = value;
        }

        return value;
    }

    [HarmonyPatch(typeof(BuildingBase), nameof(BuildingBase.SwitchState))]
    public static class BuildingBase_SwitchState
    {
        public static void Postfix(BuildingBase __instance, EBuildingState nextState)
        {
            var patchInformation = GetPatchInformation(__instance);
            // Example: an entry with Changes 3 becomes 4 in this copy, and only the next write
            // makes it stick.
            patchInformation.Changes += 1;

            PerformanceData.PatchData[__instance.GetType().Name] = patchInformation;
        }
    }

    [HarmonyPatch(typeof(BuildingBase), nameof(BuildingBase.PostUpdate))]
    public static class BuildingBase_PostUpdate
    {
        /// <summary>
        /// One watch is shared by all instances: each Prefix replaces it, and Postfix reads the
        /// most recently started one.
        /// </summary>
        private static Stopwatch? s_watch;

        public static void Prefix()
        {
            s_watch = Stopwatch.StartNew();
        }

        public static void Postfix(BuildingBase __instance)
        {
            // The watch is null only if Postfix runs before any Prefix has run.
            if (s_watch == null)
            {
                return;
            }

            s_watch.Stop();

            // For example, 2.5 ms elapsed is added to the type's total Runtime below.
            var msTime = s_watch.Elapsed.TotalMilliseconds;

            var patchInformation = GetPatchInformation(__instance);
            patchInformation.Runtime += msTime;

            if (!patchInformation.BuildingToStateMap.ContainsKey(__instance.GetInstanceID()))
            {
                patchInformation.BuildingToStateMap.Add(__instance.GetInstanceID(), (new PatchState
                {
                    RenderedCount = 0,
                    Runtime = 0.0,
                }));
            }

            // Replaces the instance's entry with zero values on every call, whatever it held
            // before.
            patchInformation.BuildingToStateMap[__instance.GetInstanceID()] = (new PatchState
            {
                RenderedCount = 0,
                Runtime = 0.0,
            });

            PerformanceData.PatchData[__instance.GetType().Name] = patchInformation;
        }
    }

    [HarmonyPatch(typeof(FishFarmingPool), "Update")]
    public static class FishFamingPool_Update
    {
        /// <summary>
        /// A separate watch from the PostUpdate patch, so the two timings do not overwrite each
        /// other.
        /// </summary>
        private static Stopwatch? s_stopWatch;

        public static void Prefix()
        {
            s_stopWatch = Stopwatch.StartNew();
        }

        public static void Postfix(FishFarmingPool __instance)
        {
            if (s_stopWatch == null)
            {
                return;
            }

            s_stopWatch.Stop();

            var msTime = s_stopWatch.Elapsed.TotalMilliseconds;

            var patchInformation = GetPatchInformation(__instance);
            patchInformation.Runtime += msTime;

            var instanceId = __instance.GetInstanceID();

            if (!patchInformation.BuildingToStateMap.ContainsKey(instanceId))
            {
                patchInformation.BuildingToStateMap.Add(instanceId, (new PatchState
                {
                    RenderedCount = 0,
                    Runtime = 0.0,
                }));
            }

            // This is a struct copy, so a new value is built below and stored back.
            var info = patchInformation.BuildingToStateMap[instanceId];

            var existing = info.Runtime;
            // Example: an entry with RenderedCount 2 and Runtime 1.0, plus msTime 0.5, becomes 3
            // and 1.5.
            var renderCount = info.RenderedCount + 1;

            info = new PatchState
            {
                RenderedCount = renderCount,
                Runtime = existing + msTime,
            };

            patchInformation.BuildingToStateMap[instanceId] = info;

            PerformanceData.PatchData[__instance.GetType().Name] = patchInformation;
        }
    }
}
