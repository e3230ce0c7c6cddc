// Stand-in for the host game's mod loading types (ModContentPack, Mod, ModSettings, LoadedModManager, ModsConfig).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Verse
{
    public partial class ModContentPack
    {
        /// <summary>
        /// Both are fixed at false in this stub. The game decides them from the pack's package id,
        /// so there the core pack and the official expansion packs give true.
        /// </summary>
        public bool IsCoreMod => false;
        public bool IsOfficialMod => false;
        public string RootDir;
        public string PackageId;
        public string Name;
        public Assembly assembly;
        private ModMetaData metaData;
        /// <summary>The pack's About data; the stand-in packs list no dependencies.</summary>
        public ModMetaData ModMetaData => metaData ??= new ModMetaData(PackageId, Name);
        /// <summary>The folders whose Defs are read, highest priority first: the pack's root.</summary>
        public List<string> foldersToLoadDescendingOrder => new List<string> { RootDir };
        public ModContentPack(string rootDir, string packageId, string name, Assembly assembly)
        {
            RootDir = rootDir; PackageId = packageId.ToLowerInvariant(); Name = name; this.assembly = assembly;
        }
        public string PackageIdPlayerFacing => PackageId;
        public string FolderName => RootDir == null ? Name : Path.GetFileName(RootDir);
        public List<Assembly> LoadedAssemblies => assembly == null ? new List<Assembly>() : new List<Assembly> { assembly };
        public ModAssemblyHandler assemblies => new ModAssemblyHandler { loadedAssemblies = LoadedAssemblies };
        public IEnumerable<Def> AllDefs => HostLoader.LoadedDefs.Where(d => d.modContentPack == this);
        public override string ToString() => Name;
    }

    public abstract partial class Mod
    {
        private ModSettings modSettings;
        private readonly ModContentPack intContent;
        public ModContentPack Content => intContent;
        protected Mod(ModContentPack content) { intContent = content; }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings != null && !(modSettings is T))
            {
                Log.Error($"Mod {Content?.Name} attempted to read two different settings classes (was {modSettings.GetType()}, is now {typeof(T)})");
                return null;
            }
            if (modSettings == null)
            {
                modSettings = LoadedModManager.ReadModSettings<T>(Content?.FolderName ?? GetType().Name, GetType().Name);
                modSettings.Mod = this;
            }
            return (T)modSettings;
        }

        public virtual void WriteSettings()
        {
            if (modSettings != null) modSettings.Write();
        }

        public virtual void DoSettingsWindowContents(Rect inRect) { }
        public virtual string SettingsCategory() => "";
    }

    public abstract partial class ModSettings : IExposable
    {
        public Mod Mod;
        public virtual void ExposeData() { }
        public void Write() => LoadedModManager.WriteModSettings(Mod?.Content?.FolderName ?? Mod?.GetType().Name, Mod?.GetType().Name, this);
    }

    public static partial class LoadedModManager
    {
        public static readonly List<ModContentPack> runningMods = new List<ModContentPack>();
        public static readonly Dictionary<Type, Mod> runningModClasses = new Dictionary<Type, Mod>();
        public static List<ModContentPack> RunningModsListForReading => runningMods;
        public static IEnumerable<ModContentPack> RunningMods => runningMods;
        public static IEnumerable<Mod> ModHandles => runningModClasses.Values;
        public static T GetMod<T>() where T : Mod => runningModClasses.TryGetValue(typeof(T), out Mod m) ? (T)m : null;
        public static Mod GetMod(Type type) => runningModClasses.TryGetValue(type, out Mod m) ? m : null;

        /// <summary>Settings files live in HostLoader.SettingsDir, one plain XML file a Mod class.</summary>
        public static string GetSettingsFilename(string modIdentifier, string modHandleName) =>
            Path.Combine(HostLoader.SettingsDir, $"Mod_{modIdentifier}_{modHandleName}.xml");

        public static T ReadModSettings<T>(string modIdentifier, string modHandleName) where T : ModSettings, new()
        {
            string file = GetSettingsFilename(modIdentifier, modHandleName);
            T target = null;
            if (File.Exists(file))
            {
                try
                {
                    Scribe.loader.InitLoading(file);
                    Scribe_Deep.Look(ref target, "ModSettings");
                }
                catch (Exception e) { Log.Warning($"Caught exception while loading mod settings data for {modIdentifier}. Generating fresh settings. The exception was: {e}"); target = null; }
                finally { Scribe.loader.FinalizeLoading(); }
            }
            return target ?? new T();
        }

        public static void WriteModSettings(string modIdentifier, string modHandleName, ModSettings settings)
        {
            Directory.CreateDirectory(HostLoader.SettingsDir);
            Scribe.saver.InitSaving(GetSettingsFilename(modIdentifier, modHandleName), "SettingsBlock");
            try { Scribe_Deep.Look(ref settings, "ModSettings"); }
            finally { Scribe.saver.FinalizeSaving(); }
        }
    }

    public static partial class ModsConfig
    {
        /// <summary>Package ids of active mods: every part's pack and the outside stand-ins that HostLoader lists.</summary>
        public static readonly HashSet<string> ActiveIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static bool IsActive(string id) => id != null && (ActiveIds.Contains(id) || ActiveIds.Contains(id.Replace("_steam", "")));
        /// <summary>
        /// These are plain settable fields fixed at true in this stub. In the game they are
        /// read-only properties that are true only while that expansion is active.
        /// </summary>
        public static bool RoyaltyActive = true;
        public static bool IdeologyActive = true;
        public static bool BiotechActive = true;
        public static bool AnomalyActive = true;
        public static bool OdysseyActive = true;
    }
}
