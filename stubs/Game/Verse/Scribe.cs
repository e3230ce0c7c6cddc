// Stand-in for the host game's save system (Scribe and its Look helpers), writing and reading plain XML files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Verse
{
    public interface IExposable { void ExposeData(); }
    public interface ILoadReferenceable { string GetUniqueLoadID(); }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs, PostLoadInit }
    public enum LookMode { Undefined, Value, Deep, Reference, Def, LocalTargetInfo, TargetInfo, GlobalTargetInfo, BodyPart }

    public static partial class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        public static readonly ScribeSaver saver = new ScribeSaver();
        public static readonly ScribeLoader loader = new ScribeLoader();
        public static bool EnterNode(string name)
        {
            if (mode == LoadSaveMode.Saving) { saver.EnterNode(name); return true; }
            if (mode == LoadSaveMode.LoadingVars) return loader.EnterNode(name);
            return true;
        }
        public static void ExitNode()
        {
            if (mode == LoadSaveMode.Saving) saver.ExitNode();
            else if (mode == LoadSaveMode.LoadingVars) loader.ExitNode();
        }
    }

    public partial class ScribeSaver
    {
        private XmlDocument doc;
        private readonly Stack<XmlElement> stack = new Stack<XmlElement>();
        private string path;
        public void InitSaving(string file, string rootName)
        {
            path = file; doc = new XmlDocument(); stack.Clear();
            XmlElement root = doc.CreateElement(rootName); doc.AppendChild(root); stack.Push(root);
            Scribe.mode = LoadSaveMode.Saving;
        }
        public void FinalizeSaving() { doc.Save(path); stack.Clear(); Scribe.mode = LoadSaveMode.Inactive; }
        public void EnterNode(string name) { XmlElement e = doc.CreateElement(name); stack.Peek().AppendChild(e); stack.Push(e); }
        public void ExitNode() => stack.Pop();
        public void WriteElement(string name, string value) { XmlElement e = doc.CreateElement(name); e.InnerText = value ?? ""; stack.Peek().AppendChild(e); }
        public void WriteAttribute(string name, string value) => stack.Peek().SetAttribute(name, value);
    }

    public partial class ScribeLoader
    {
        public XmlNode curXmlParent;
        private readonly Stack<XmlNode> stack = new Stack<XmlNode>();
        public void InitLoading(string file)
        {
            XmlDocument doc = new XmlDocument(); doc.Load(file);
            curXmlParent = doc.DocumentElement; stack.Clear();
            Scribe.mode = LoadSaveMode.LoadingVars;
        }
        /// <summary>
        /// Mode goes straight from LoadingVars to Inactive here; the game runs its cross-reference
        /// and post-load-init passes before it ends loading.
        /// </summary>
        public void FinalizeLoading()
        {
            // Cross-references and post-load hooks run over the same tree after the vars pass.
            Scribe.mode = LoadSaveMode.Inactive; curXmlParent = null; stack.Clear();
        }
        public bool EnterNode(string name)
        {
            XmlNode n = curXmlParent?[name];
            if (n == null) return false;
            stack.Push(curXmlParent); curXmlParent = n; return true;
        }
        public void ExitNode() { if (stack.Count > 0) curXmlParent = stack.Pop(); }
    }

    public static partial class ScribeValueParser
    {
        public static string ToText(object v) => v switch
        {
            null => null,
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            IFormattable fm => fm.ToString(null, CultureInfo.InvariantCulture),
            UnityEngine.Vector2 v2 => $"({v2.x.ToString(CultureInfo.InvariantCulture)}, {v2.y.ToString(CultureInfo.InvariantCulture)})",
            UnityEngine.Color c => $"RGBA({c.r.ToString(CultureInfo.InvariantCulture)}, {c.g.ToString(CultureInfo.InvariantCulture)}, {c.b.ToString(CultureInfo.InvariantCulture)}, {c.a.ToString(CultureInfo.InvariantCulture)})",
            _ => v.ToString(),
        };

        public static object FromText(string s, Type t)
        {
            if (t == typeof(string)) return s;
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (u.IsEnum) return Enum.Parse(u, s.Trim(), true);
            if (u == typeof(UnityEngine.Vector2) || u == typeof(UnityEngine.Color) || u == typeof(UnityEngine.Vector3))
            {
                float[] f = s.Trim().TrimStart('R', 'G', 'B', 'A').Trim('(', ')').Split(',').Select(x => float.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
                if (u == typeof(UnityEngine.Vector2)) return new UnityEngine.Vector2(f[0], f[1]);
                if (u == typeof(UnityEngine.Vector3)) return new UnityEngine.Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0);
                return new UnityEngine.Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
            }
            if (u == typeof(Type)) return GenTypes.GetTypeInAnyAssembly(s.Trim());
            // Value types that parse themselves (IntVec3, IntVec2, FloatRange, IntRange, ...).
            System.Reflection.MethodInfo fromString = u.GetMethod("FromString", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (fromString != null && fromString.ReturnType == u) return fromString.Invoke(null, new object[] { s });
            return Convert.ChangeType(s.Trim(), u, CultureInfo.InvariantCulture);
        }
    }

    public static partial class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (forceSave || !EqualityComparer<T>.Default.Equals(value, defaultValue) || value == null && defaultValue != null)
                    Scribe.saver.WriteElement(label, ScribeValueParser.ToText(value));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XmlNode n = Scribe.loader.curXmlParent?[label];
                value = n == null ? defaultValue : (T)ScribeValueParser.FromText(n.InnerText, typeof(T));
            }
        }
    }

    public static partial class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def
        {
            if (Scribe.mode == LoadSaveMode.Saving) { if (value != null) Scribe.saver.WriteElement(label, value.defName); }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XmlNode n = Scribe.loader.curXmlParent?[label];
                // A defName with no matching def gives null silently here; the game logs an error
                // for it.
                value = n == null ? null : DefDatabase<T>.GetNamedSilentFail(n.InnerText);
            }
        }
    }

    public static partial class Scribe_Deep
    {
        public static void Look<T>(ref T target, string label, params object[] ctorArgs)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (target == null) return;
                Scribe.saver.EnterNode(label);
                if (target.GetType() != typeof(T)) Scribe.saver.WriteAttribute("Class", target.GetType().FullName);
                ((IExposable)target).ExposeData();
                Scribe.saver.ExitNode();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                if (!Scribe.loader.EnterNode(label)) { target = default; return; }
                try
                {
                    string cls = (Scribe.loader.curXmlParent as XmlElement)?.GetAttribute("Class");
                    Type t = string.IsNullOrEmpty(cls) ? typeof(T) : GenTypes.GetTypeInAnyAssembly(cls) ?? typeof(T);
                    target = (T)Activator.CreateInstance(t, ctorArgs);
                    ((IExposable)target).ExposeData();
                }
                finally { Scribe.loader.ExitNode(); }
            }
        }
    }

    public static partial class Scribe_References
    {
        /// <summary>Saves the load id; loading resolves it among the things and pawns of the current game.</summary>
        public static void Look<T>(ref T refee, string label, bool saveDestroyedThings = false) where T : ILoadReferenceable
        {
            // saveDestroyedThings is ignored: a destroyed thing's id is still written, where the
            // game writes null for it unless the flag is set.
            if (Scribe.mode == LoadSaveMode.Saving) { if (refee != null) Scribe.saver.WriteElement(label, refee.GetUniqueLoadID()); }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XmlNode n = Scribe.loader.curXmlParent?[label];
                // The id is resolved at once in the vars pass here; the game only registers it
                // then and resolves it in the cross-reference pass, after every object has loaded.
                refee = n == null ? default : (T)HostLoader.FindReferenceable(n.InnerText);
            }
        }
    }

    public static partial class Scribe_Collections
    {
        private static void SaveItem<T>(T item, LookMode mode)
        {
            if (mode == LookMode.Deep) { Scribe_Deep.Look(ref item, "li"); return; }
            if (mode == LookMode.Def) { Scribe.saver.WriteElement("li", (item as Def)?.defName); return; }
            if (mode == LookMode.Reference) { Scribe.saver.WriteElement("li", (item as ILoadReferenceable)?.GetUniqueLoadID()); return; }
            Scribe.saver.WriteElement("li", ScribeValueParser.ToText(item));
        }

        private static T LoadItem<T>(XmlNode li, LookMode mode, object[] ctorArgs)
        {
            if (mode == LookMode.Deep)
            {
                string cls = (li as XmlElement)?.GetAttribute("Class");
                Type t = string.IsNullOrEmpty(cls) ? typeof(T) : GenTypes.GetTypeInAnyAssembly(cls) ?? typeof(T);
                T item = (T)Activator.CreateInstance(t, ctorArgs);
                XmlNode parent = Scribe.loader.curXmlParent;
                Scribe.loader.curXmlParent = li;
                try { ((IExposable)item).ExposeData(); } finally { Scribe.loader.curXmlParent = parent; }
                return item;
            }
            if (mode == LookMode.Def) return (T)(object)GenDefDatabase.GetDef(typeof(T), li.InnerText);
            if (mode == LookMode.Reference) return (T)HostLoader.FindReferenceable(li.InnerText);
            return (T)ScribeValueParser.FromText(li.InnerText, typeof(T));
        }

        private static LookMode Resolve<T>(LookMode mode)
        {
            if (mode != LookMode.Undefined) return mode;
            if (typeof(Def).IsAssignableFrom(typeof(T))) return LookMode.Def;
            if (typeof(IExposable).IsAssignableFrom(typeof(T))) return LookMode.Deep;
            return LookMode.Value;
        }

        public static void Look<T>(ref List<T> list, string label, LookMode lookMode = LookMode.Undefined, params object[] ctorArgs)
        {
            LookMode mode = Resolve<T>(lookMode);
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (list == null) return;
                Scribe.saver.EnterNode(label);
                foreach (T item in list) SaveItem(item, mode);
                Scribe.saver.ExitNode();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XmlNode n = Scribe.loader.curXmlParent?[label];
                if (n == null) { list = null; return; }
                list = new List<T>();
                foreach (XmlNode li in n.ChildNodes) if (li.Name == "li") list.Add(LoadItem<T>(li, mode, ctorArgs));
            }
        }

        public static void Look<T>(ref List<T> list, bool saveDestroyedThings, string label, LookMode lookMode = LookMode.Undefined, params object[] ctorArgs) =>
            Look(ref list, label, lookMode, ctorArgs);

        public static void Look<T>(ref HashSet<T> set, string label, LookMode lookMode = LookMode.Undefined)
        {
            List<T> list = set?.ToList();
            Look(ref list, label, lookMode);
            if (Scribe.mode == LoadSaveMode.LoadingVars) set = list == null ? null : new HashSet<T>(list);
        }

        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode = LookMode.Undefined, LookMode valueLookMode = LookMode.Undefined)
        {
            List<K> keys = null; List<V> values = null;
            Look(ref dict, label, keyLookMode, valueLookMode, ref keys, ref values);
        }

        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode, ref List<K> keysWorkingList, ref List<V> valuesWorkingList, bool logNullErrors = true, bool saveDestroyedKeys = false, bool saveDestroyedValues = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (dict == null) return;
                keysWorkingList = dict.Keys.ToList(); valuesWorkingList = dict.Values.ToList();
            }
            if (!Scribe.EnterNode(label)) { if (Scribe.mode == LoadSaveMode.LoadingVars) dict = null; return; }
            try
            {
                Look(ref keysWorkingList, "keys", keyLookMode);
                Look(ref valuesWorkingList, "values", valueLookMode);
            }
            finally { Scribe.ExitNode(); }
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                dict = new Dictionary<K, V>();
                // Pairs past the shorter list are dropped without a message, and logNullErrors and
                // the saveDestroyed flags are ignored; the game reports a key count that differs
                // from the value count.
                if (keysWorkingList != null && valuesWorkingList != null)
                    for (int i = 0; i < keysWorkingList.Count && i < valuesWorkingList.Count; i++) dict[keysWorkingList[i]] = valuesWorkingList[i];
            }
        }
    }
}
