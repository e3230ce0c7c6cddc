// Stand-in for BepInEx's Chainloader and the Unity player loop of 013's game: loads [BepInPlugin] classes onto the manager GameObject and runs frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    /// <summary>What the loader reached for one plug-in.</summary>
    public class PluginReport
    {
        public Type type;
        public string GUID, Name, Version;
        public readonly List<string> dependencies = new List<string>();
        public BaseUnityPlugin instance;
        public int patches;
        public readonly List<string> errors = new List<string>();
        public bool Failed => errors.Count > 0;
        public override string ToString() =>
            $"{type.Assembly.GetName().Name}: {(Failed ? "FAILED" : "loaded")}; plugin {type.FullName} [{GUID} {Name} {Version}]; " +
            $"depends on [{string.Join(", ", dependencies)}]; patches {patches}" + (Failed ? "; errors: " + string.Join(" | ", errors) : "");
    }

    public static class Chainloader
    {
        public static readonly List<PluginReport> Plugins = new List<PluginReport>();
        /// <summary>The game objects whose components get Unity's per-frame messages, the manager object first.</summary>
        public static readonly List<GameObject> Scene = new List<GameObject>();
        public static GameObject ManagerObject;
        public static string RootDir = Environment.GetEnvironmentVariable("MODS_ROOT") ?? FindRoot();
        private static bool started;

        private static string FindRoot()
        {
            for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "Mods.slnx"))) return d.FullName;
            return Directory.GetCurrentDirectory();
        }

        /// <summary>Loads every plug-in once: the part folders' assemblies are searched for [BepInPlugin] classes.</summary>
        public static List<PluginReport> Start()
        {
            if (started) return Plugins;
            started = true;
            ManagerObject = new GameObject("BepInEx_Manager");
            Scene.Add(ManagerObject);
            foreach (string dir in Directory.GetDirectories(RootDir).OrderBy(d => d, StringComparer.Ordinal))
            {
                string folder = Path.GetFileName(dir);
                // This stub finds plug-ins in assemblies named after the numbered part folders
                // that have a project file, loaded by name. BepInEx instead loads DLL files found
                // under its plugins folder.
                if (!Regex.IsMatch(folder, @"^\d{3}_") || !File.Exists(Path.Combine(dir, folder + ".csproj"))) continue;
                Assembly asm;
                try { asm = Assembly.Load(new AssemblyName(folder)); }
                catch (FileNotFoundException) { continue; }
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.IsDefined(typeof(BepInPlugin), false)))
                    Load(t);
            }
            return Plugins;
        }

        private static void Load(Type t)
        {
            BepInPlugin info = t.GetCustomAttribute<BepInPlugin>();
            PluginReport r = new PluginReport { type = t, GUID = info.GUID, Name = info.Name, Version = info.Version };
            // Dependencies are only recorded here. BepInEx orders plug-ins by their dependencies
            // and skips one whose hard dependency is missing; this stub loads each plug-in in
            // folder order, whatever it depends on.
            r.dependencies.AddRange(t.GetCustomAttributes<BepInDependency>().Select(d => d.DependencyGUID));
            Plugins.Add(r);
            try { r.instance = (BaseUnityPlugin)ManagerObject.AddComponent(t); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException ? e.InnerException ?? e : e;
                r.errors.Add(inner.GetType().Name + ": " + inner.Message);
                Console.WriteLine("Chainloader: " + inner);
            }
            foreach (MethodBase m in Harmony.GetAllPatchedMethods().ToList())
            {
                Patches p = Harmony.GetPatchInfo(m);
                r.patches += p.Prefixes.Concat(p.Postfixes).Concat(p.Transpilers).Concat(p.Finalizers).Count(x => x.PatchMethod.DeclaringType?.Assembly == t.Assembly);
            }
        }

        /// <summary>Adds a game object with one component to the scene.</summary>
        public static T Spawn<T>(string name) where T : Component, new()
        {
            GameObject go = new GameObject(name);
            Scene.Add(go);
            return go.AddComponent<T>();
        }

        public static void Despawn(Component c) => Scene.Remove(c.gameObject);

        /// <summary>One frame: the keys pressed this frame, Update on every enabled behaviour of the scene, then OnGUI.</summary>
        public static void RunFrame(params KeyCode[] pressed)
        {
            Input.Down.Clear();
            foreach (KeyCode k in pressed) Input.Down.Add(k);
            foreach (MonoBehaviour b in Behaviours()) Message(b, "Update");
            GUIRecord.NewFrame();
            foreach (MonoBehaviour b in Behaviours()) Message(b, "OnGUI");
            Input.Down.Clear();
            Time.frameCount++;
        }

        /// <summary>The texts the last frame's OnGUI drew.</summary>
        public static List<string> Drawn => GUIRecord.Texts.Select(d => d.text).ToList();

        private static List<MonoBehaviour> Behaviours() => Scene.ToList().SelectMany(go => go.Components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        /// <summary>Calls a Unity message by name, as Unity does: declared on the class or any base class, any access.</summary>
        private static void Message(MonoBehaviour b, string name)
        {
            for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(b, null); return; }
            }
        }
    }
}
