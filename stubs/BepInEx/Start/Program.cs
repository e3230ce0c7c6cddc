// The start of the BepInEx plug-in (013) in place of its game: loads the plug-in as BepInEx would, builds a small scene
// of buildings and fish pools, runs frames with state changes and a PageUp press, and prints what the overlay drew.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

namespace BepInExStart
{
    public class Sawmill : BuildingBase { }
    public class House : BuildingBase { }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : 10;
            var plugins = Chainloader.Start();
            Sawmill mill = Chainloader.Spawn<Sawmill>("Sawmill");
            mill.workMs = 2;
            House house = Chainloader.Spawn<House>("House");
            house.workMs = 0.5;
            Chainloader.Spawn<FishFarmingPool>("Pool A").workMs = 1;
            Chainloader.Spawn<FishFarmingPool>("Pool B").workMs = 1;
            for (int f = 1; f <= frames; f++)
            {
                if (f % 2 == 0) mill.SwitchState(mill.State == EBuildingState.Working ? EBuildingState.Idle : EBuildingState.Working);
                if (f == 3) house.SwitchState(EBuildingState.Disabled);
                Chainloader.RunFrame(f == 1 ? new[] { KeyCode.PageUp } : new KeyCode[0]);
            }
            Console.WriteLine();
            Console.WriteLine($"BepInEx: {plugins.Count} plug-in(s), scene of {Chainloader.Scene.Count - 1} objects, {frames} frames, PageUp pressed in frame 1");
            foreach (PluginReport r in plugins) Console.WriteLine(r);
            Console.WriteLine("Overlay drew in the last frame:");
            foreach (string line in Chainloader.Drawn) Console.Write("  " + line);
            return plugins.Count == 0 || plugins.Any(r => r.Failed) ? 1 : 0;
        }
    }
}
