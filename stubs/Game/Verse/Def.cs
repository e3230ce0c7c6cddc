// Stand-in for the host game's def system (Def, DefDatabase, DefOf and startup attributes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class Editable
    {
        public virtual void ResolveReferences() { }
        public virtual void PostLoad() { }
        public virtual IEnumerable<string> ConfigErrors() { yield break; }
    }

    public partial class Def : Editable
    {
        public string defName = "UnnamedDef";
        public string label;
        public string description;
        public ModContentPack modContentPack;
        public ushort shortHash;
        public ushort index = ushort.MaxValue;
        public List<DefModExtension> modExtensions;
        public TaggedString LabelCap => label.CapitalizeFirst() ?? defName;
        public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();
        public bool HasModExtension<T>() where T : DefModExtension => GetModExtension<T>() != null;
        public override string ToString() => defName;
        public static bool operator true(Def d) => d != null;
        public static bool operator false(Def d) => d == null;
    }

    public partial class DefModExtension { }

    public static partial class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defsList = new List<T>();
        private static readonly Dictionary<string, T> defsByName = new Dictionary<string, T>();
        public static IEnumerable<T> AllDefs => defsList;
        public static List<T> AllDefsListForReading => defsList;
        public static int DefCount => defsList.Count;
        public static void Add(T def)
        {
            if (defsByName.TryGetValue(def.defName, out T old)) defsList.Remove(old);
            def.index = (ushort)defsList.Count;
            defsList.Add(def);
            defsByName[def.defName] = def;
        }
        public static void Add(IEnumerable<T> defs) { foreach (T d in defs) Add(d); }
        public static void Clear() { defsList.Clear(); defsByName.Clear(); }
        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            if (defName != null && defsByName.TryGetValue(defName, out T d)) return d;
            if (errorOnFail) Log.Error($"Failed to find {typeof(T)} named {defName}. There are {defsList.Count} defs of this type loaded.");
            return null;
        }
        public static T GetNamedSilentFail(string defName) => GetNamed(defName, false);
        public static T GetRandom() => defsList.Count == 0 ? null : defsList[Rand.Range(0, defsList.Count)];
        public static void ResolveAllReferences() { foreach (T d in defsList.ToList()) d.ResolveReferences(); }
    }

    /// <summary>Untyped access to the def databases, used by the loader.</summary>
    public static partial class GenDefDatabase
    {
        /// <summary>
        /// Ignores specialCaseForSoundDefs, so a missing sound gives null, where RimWorld returns a
        /// placeholder SoundDef of that name.
        /// </summary>
        public static Def GetDefSilentFail(System.Type type, string targetDefName, bool specialCaseForSoundDefs = true) => type == null ? null : GetDef(type, targetDefName);
        public static void AddDef(Def def, Type type)
        {
            for (Type t = type; t != null && typeof(Def).IsAssignableFrom(t); t = t.BaseType)
            {
                typeof(DefDatabase<>).MakeGenericType(t).GetMethod("Add", new[] { t }).Invoke(null, new object[] { def });
                if (t == typeof(Def)) break;
            }
        }
        public static Def GetDef(Type defType, string defName) =>
            (Def)typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("GetNamed").Invoke(null, new object[] { defName, false });
        public static IEnumerable<Def> AllDefs(Type defType) =>
            ((System.Collections.IEnumerable)typeof(DefDatabase<>).MakeGenericType(defType).GetProperty("AllDefs").GetValue(null)).Cast<Def>();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class StaticConstructorOnStartup : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public partial class MayRequireAttribute : Attribute { public MayRequireAttribute(string modId) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public partial class MayRequireIdeologyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public partial class MayRequireBiotechAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public partial class MayRequireRoyaltyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public partial class MayRequireAnomalyAttribute : Attribute { }

    public static partial class DefOfHelper
    {
        /// <summary>
        /// An empty body here, unlike RimWorld, which warns when a DefOf class is used before its
        /// fields are bound.
        /// </summary>
        public static void EnsureInitializedInCtor(Type defOf) { }
    }
}

namespace RimWorld
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public partial class DefOf : System.Attribute { }
}
