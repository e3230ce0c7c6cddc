// Stand-in for the host game's start: packs per part folder, the Defs XML loader, Mod classes, DefOf binding,
// static constructors, and a small game with one map and two colonists. The host program, tests and runs call Start().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml;
using HarmonyLib;

namespace Verse
{
    /// <summary>What the host reached for one part.</summary>
    public partial class PartReport
    {
        public ModContentPack pack;
        public readonly List<string> modClasses = new List<string>();
        public readonly List<string> startupClasses = new List<string>();
        public readonly List<string> components = new List<string>();
        public readonly List<string> errors = new List<string>();
        public int defs;
        public int patches;
        public bool Failed => errors.Count > 0;
        public override string ToString() =>
            $"{pack.FolderName}: {(Failed ? "FAILED" : "loaded")}; mods [{string.Join(", ", modClasses)}]; patches {patches}; defs {defs}; " +
            $"startup [{string.Join(", ", startupClasses)}]; components [{string.Join(", ", components)}]" + (Failed ? "; errors: " + string.Join(" | ", errors) : "");
    }

    public static partial class HostLoader
    {
        /// <summary>Package ids of outside mods whose stand-ins are in stubs/ and count as active.</summary>
        public static readonly List<string> OutsidePackageIds = new List<string>();
        public static readonly List<Def> LoadedDefs = new List<Def>();
        public static readonly List<PartReport> Reports = new List<PartReport>();
        public static string RootDir = Environment.GetEnvironmentVariable("MODS_ROOT") ?? FindRoot();
        public static string SettingsDir = Environment.GetEnvironmentVariable("MODS_SETTINGS") ?? Path.Combine(Path.GetTempPath(), "mods-settings-" + Environment.ProcessId);
        private static bool started;

        private static string FindRoot()
        {
            for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "Mods.slnx"))) return d.FullName;
            return Directory.GetCurrentDirectory();
        }

        /// <summary>Runs the whole start once: packs, defs, Mod classes, DefOfs, static constructors, then a new game.</summary>
        public static List<PartReport> Start()
        {
            if (started) return Reports;
            started = true;
            foreach (string id in OutsidePackageIds) ModsConfig.ActiveIds.Add(id);
            MakePacks();
            LoadOutsideAssemblies();
            LoadDefs(Path.Combine(RootDir, "stubs", "Game", "Defs"), null);
            // The defs of the outside mods' stand-ins: stubs/<Outside>/Defs, with the stand-in's pack where it runs as one.
            foreach (string dir in Directory.GetDirectories(Path.Combine(RootDir, "stubs")).OrderBy(d => d, StringComparer.Ordinal))
                if (Path.GetFileName(dir) != "Game") LoadDefs(Path.Combine(dir, "Defs"), LoadedModManager.runningMods.FirstOrDefault(p => p.RootDir == dir));
            foreach (PartReport r in Reports) Guard(r, () => LoadDefs(Path.Combine(r.pack.RootDir, "Defs"), r.pack));
            ResolveDefs();
            // Here Mod classes are made after every def is loaded and resolved. The game makes
            // them before it reads any def XML, so a Mod constructor here can see defs that it
            // would not see in the game.
            foreach (PartReport r in Reports) Guard(r, () => MakeModClasses(r));
            BindDefOfs();
            foreach (PartReport r in Reports) Guard(r, () => RunStaticConstructors(r));
            Guard(null, () => Current.Game = GameMaker.NewGame());
            CountPatches();
            return Reports;
        }

        private static void Guard(PartReport r, Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException || e is TypeInitializationException ? e.InnerException ?? e : e;
                if (r != null) r.errors.Add(inner.GetType().Name + ": " + inner.Message);
                Log.Error("Host start: " + inner);
            }
        }

        private static void MakePacks()
        {
            foreach (string dir in Directory.GetDirectories(RootDir).OrderBy(d => d, StringComparer.Ordinal))
            {
                string folder = Path.GetFileName(dir);
                if (!Regex.IsMatch(folder, @"^\d{3}_") || !File.Exists(Path.Combine(dir, folder + ".csproj"))) continue;
                Assembly asm;
                try { asm = Assembly.Load(new AssemblyName(folder)); }
                catch (FileNotFoundException) { continue; }
                if (folder.StartsWith("013_")) continue; // the BepInEx plug-in has its own start in stubs/BepInEx
                // The outside mods a part uses load with it, as the host loads every active mod's assemblies.
                foreach (AssemblyName reference in asm.GetReferencedAssemblies()) Assembly.Load(reference);
                string packageId = folder, name = folder;
                string about = Path.Combine(dir, "About", "About.xml");
                if (File.Exists(about))
                {
                    XmlDocument doc = new XmlDocument(); doc.Load(about);
                    packageId = doc.DocumentElement["packageId"]?.InnerText ?? folder;
                    name = doc.DocumentElement["name"]?.InnerText ?? folder;
                }
                ModContentPack pack = new ModContentPack(dir, packageId, name, asm);
                LoadedModManager.runningMods.Add(pack);
                ModsConfig.ActiveIds.Add(pack.PackageId);
                Reports.Add(new PartReport { pack = pack });
            }
        }

        /// <summary>Loads the outside stand-ins (stubs/<Outside>/<Outside>.csproj) that sit beside the host, as the host loads every active mod's
        /// assemblies before patching: parts that find outside types only by name (AccessTools.TypeByName) then see them.</summary>
        private static void LoadOutsideAssemblies()
        {
            string[] notOutside = { "Game", "Unity", "Host", "BepInEx" };
            foreach (string dir in Directory.GetDirectories(Path.Combine(RootDir, "stubs")).OrderBy(d => d, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(dir);
                if (notOutside.Contains(name) || !File.Exists(Path.Combine(dir, name + ".csproj"))) continue;
                Assembly asm;
                try { asm = Assembly.Load(new AssemblyName(name)); }
                catch (FileNotFoundException) { continue; }
                // A stand-in with an About.xml is a running mod pack too, for parts that look a mod up by its package id.
                string about = Path.Combine(dir, "About", "About.xml");
                if (!File.Exists(about)) continue;
                XmlDocument doc = new XmlDocument(); doc.Load(about);
                ModContentPack pack = new ModContentPack(dir, doc.DocumentElement["packageId"].InnerText, doc.DocumentElement["name"]?.InnerText ?? name, asm);
                LoadedModManager.runningMods.Add(pack);
                ModsConfig.ActiveIds.Add(pack.PackageId);
            }
            GenTypes.ClearCache();
        }

        public static PartReport ReportFor(string folderPrefix) => Reports.FirstOrDefault(r => r.pack.FolderName.StartsWith(folderPrefix));

        // ---------- Defs ----------
        private static readonly List<Action> crossRefs = new List<Action>();

        /// <summary>
        /// No XML inheritance (ParentName, Abstract) or patch operations are applied here. The
        /// game's loader merges and patches all def XML before it turns any of it into defs.
        /// </summary>
        public static void LoadDefs(string dir, ModContentPack pack)
        {
            if (!Directory.Exists(dir)) return;
            foreach (string file in Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                XmlDocument doc = new XmlDocument(); doc.Load(file);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (!(node is XmlElement e)) continue;
                    Type defType = ClassOf(e, GenTypes.GetTypeInAnyAssembly(e.Name));
                    if (defType == null || !typeof(Def).IsAssignableFrom(defType)) throw new InvalidOperationException($"{file}: no Def class named {e.Name}");
                    Def def = (Def)ReadObject(e, defType);
                    def.modContentPack = pack;
                    GenDefDatabase.AddDef(def, defType);
                    LoadedDefs.Add(def);
                    foreach (PartReport r in Reports) if (r.pack == pack) r.defs++;
                }
            }
        }

        /// <summary>Fills the def fields of objects read since the last call (the def names they named).</summary>
        public static void ResolveCrossRefs()
        {
            foreach (Action a in crossRefs.ToList()) a();
            crossRefs.Clear();
        }

        private static void ResolveDefs()
        {
            ResolveCrossRefs();
            foreach (Def d in LoadedDefs) d.ResolveReferences();
            foreach (Def d in LoadedDefs) foreach (string err in d.ConfigErrors()) Log.Warning($"Config error in {d.defName}: {err}");
        }

        private static Type ClassOf(XmlElement e, Type fallback)
        {
            string cls = e.GetAttribute("Class");
            return string.IsNullOrEmpty(cls) ? fallback : GenTypes.GetTypeInAnyAssembly(cls) ?? throw new InvalidOperationException("no class named " + cls);
        }

        /// <summary>Reads an element into an object of the given type: child elements are fields, li items fill lists.</summary>
        public static object ReadObject(XmlElement e, Type type)
        {
            type = ClassOf(e, type);
            if (!e.HasChildNodes || e.ChildNodes.Count == 1 && e.FirstChild is XmlText)
            {
                if (type == typeof(string) || type.IsPrimitive || type.IsEnum || type.IsValueType || type == typeof(Type))
                    return e.InnerText.Length == 0 && type != typeof(string) ? Activator.CreateInstance(type) : ScribeValueParser.FromText(e.InnerText, type);
            }
            object obj = Activator.CreateInstance(type, true);
            foreach (XmlNode child in e.ChildNodes)
            {
                if (!(child is XmlElement ce)) continue;
                // An unknown field throws here and stops the whole file; the game logs an XML
                // error and skips the field.
                FieldInfo f = AccessTools.Field(type, ce.Name) ?? throw new InvalidOperationException($"{type.Name} has no field {ce.Name}");
                SetField(obj, f, ce);
            }
            if (obj is Editable ed) ed.PostLoad();
            return obj;
        }

        private static void SetField(object obj, FieldInfo f, XmlElement ce)
        {
            Type ft = f.FieldType;
            if (typeof(Def).IsAssignableFrom(ft))
            {
                string name = ce.InnerText.Trim();
                crossRefs.Add(() => f.SetValue(obj, GenDefDatabase.GetDef(ft, name) ?? Missing(ft, name)));
                return;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type it = ft.GetGenericArguments()[0];
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(ft);
                f.SetValue(obj, list);
                foreach (XmlNode li in ce.ChildNodes)
                {
                    if (!(li is XmlElement le)) continue;
                    if (typeof(Def).IsAssignableFrom(it))
                    {
                        int idx = list.Count; string name = le.InnerText.Trim(); list.Add(null);
                        crossRefs.Add(() => list[idx] = GenDefDatabase.GetDef(it, name) ?? Missing(it, name));
                    }
                    else list.Add(ReadObject(le, it));
                }
                return;
            }
            f.SetValue(obj, ReadObject(ce, ft));
        }

        private static Def Missing(Type t, string name) { Log.Error($"Could not resolve cross-reference to {t.Name} named {name}"); return null; }

        // ---------- Mod classes, DefOf, static constructors ----------
        private static void MakeModClasses(PartReport r)
        {
            foreach (Type t in GenTypes.TypesOf(r.pack.assembly).Where(t => typeof(Mod).IsAssignableFrom(t) && !t.IsAbstract))
            {
                Mod m = (Mod)Activator.CreateInstance(t, r.pack);
                LoadedModManager.runningModClasses[t] = m;
                r.modClasses.Add(t.Name);
            }
        }

        public static void BindDefOfs()
        {
            foreach (Type t in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(RimWorld.DefOf), false)))
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public))
                    if (typeof(Def).IsAssignableFrom(f.FieldType))
                    {
                        Def d = GenDefDatabase.GetDef(f.FieldType, f.Name);
                        if (d == null && !f.IsDefined(typeof(MayRequireAttribute), false)) Log.Error($"Failed to find {f.FieldType.Name} named {f.Name} for {t.FullName}.");
                        f.SetValue(null, d);
                    }
        }

        private static void RunStaticConstructors(PartReport r)
        {
            foreach (Type t in GenTypes.TypesOf(r.pack.assembly).Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                r.startupClasses.Add(t.Name);
            }
        }

        private static void CountPatches()
        {
            foreach (MethodBase m in Harmony.GetAllPatchedMethods().ToList())
            {
                Patches info = Harmony.GetPatchInfo(m);
                foreach (Patch p in info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
                    foreach (PartReport r in Reports) if (p.PatchMethod.DeclaringType?.Assembly == r.pack.assembly) r.patches++;
            }
        }

        /// <summary>Notes a component the host made for the part that declares its class.</summary>
        public static void NoteComponent(object comp)
        {
            foreach (PartReport r in Reports) if (comp.GetType().Assembly == r.pack.assembly) r.components.Add(comp.GetType().Name);
        }

        /// <summary>Finds a thing, pawn or other referenceable object of the current game by its load id.</summary>
        public static object FindReferenceable(string id)
        {
            if (Current.Game == null || id == null) return null;
            foreach (Map map in Current.Game.Maps)
                foreach (Thing t in map.listerThings.AllThings) if (t.GetUniqueLoadID() == id) return t;
            return Find.FactionManager?.AllFactionsListForReading.FirstOrDefault(f => f.GetUniqueLoadID() == id);
        }
    }

    public static partial class GenTypes
    {
        private static List<Type> allTypes;
        public static IEnumerable<Assembly> AllAssemblies => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);
        public static List<Type> AllTypes => allTypes ??= AllAssemblies.SelectMany(TypesOf).ToList();
        public static IEnumerable<Type> TypesOf(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
        public static void ClearCache() => allTypes = null;
        public static IEnumerable<Type> AllSubclassesNonAbstract(this Type t) => AllTypes.Where(x => t.IsAssignableFrom(x) && x != t && !x.IsAbstract);
        public static IEnumerable<Type> AllSubclasses(this Type t) => AllTypes.Where(x => t.IsAssignableFrom(x) && x != t);
        public static IEnumerable<Type> AllTypesWithAttribute<T>() where T : Attribute => AllTypes.Where(x => x.IsDefined(typeof(T), false));

        /// <summary>Finds a type by full name, or by short name preferring the game's namespaces.</summary>
        public static Type GetTypeInAnyAssembly(string name, string namespaceIfAmbiguous = null)
        {
            Type t = AllAssemblies.Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);
            if (t != null) return t;
            List<Type> byName = AllTypes.Where(x => x.Name == name && !x.IsNested).ToList();
            if (byName.Count == 0) byName = AllTypes.Where(x => x.Name == name).ToList();
            return byName.FirstOrDefault(x => x.Namespace == namespaceIfAmbiguous) ?? byName.FirstOrDefault(x => x.Namespace == "Verse") ?? byName.FirstOrDefault(x => x.Namespace == "RimWorld") ?? byName.FirstOrDefault();
        }
    }
}
