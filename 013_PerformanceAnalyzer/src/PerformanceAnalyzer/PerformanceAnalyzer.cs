/*
 * BepInEx plugin that applies every Harmony patch in its assembly at startup. Pressing PageUp
 * toggles an on-screen list of each building type's accumulated runtime and change count, with the
 * slowest first.
 */
using BepInEx;
using HarmonyLib;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PerformanceAnalyzer;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
[BepInDependency("com.bepinex.plugin.stabilityfix")]
[BepInDependency("p4.gafr.modding.harmony")]
public class PerformanceAnalyzer : BaseUnityPlugin
{
    private bool display;

    private GameObject? hackBit;

    private void Awake()
    {
        // Plugin startup logic
        Logger.LogInfo($"Plugin {MyPluginInfo.PLUGIN_GUID} is loaded!");
        Harmony harmony = new(MyPluginInfo.PLUGIN_GUID);

        // PatchAll finds the [HarmonyPatch] classes nested inside Patches in this assembly.
        harmony.PatchAll();

        // Creates a cylinder that survives scene loads, with its renderer disabled so it is never
        // drawn.
        hackBit = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        hackBit.GetComponent<MeshRenderer>().enabled = false;
        DontDestroyOnLoad(hackBit);
    }

    void OnGUI() 
    {
        if (display)
        {
            // Negating Runtime sorts the list descending. The list is rebuilt on every OnGUI call.
            var lines = (from data in PerformanceData.PatchData
                        orderby -data.Value.Runtime
                        select $"{data.Key}: {data.Value.Runtime} - {data.Value.Changes}\n").ToList();

            // Each label gets its own rectangle, one row below the previous one.
            for (int i = 0; i < lines.Count; i++)
                GUI.Label(new Rect(50, 10 + i * 50, 400, 50), lines[i]);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.PageUp))
        {
            // GetKeyDown is true only on the frame the key is pressed, so holding it toggles once.
            display = !display;
        }
    }
}
