// Stand-in for the host game's log and translation (Log, Translator, TaggedString, NamedArgument).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public static partial class Log
    {
        /// <summary>Every line logged, with its level ("Message", "Warning", "Error").</summary>
        public static readonly List<(string level, string text)> Lines = new List<(string, string)>();
        private static readonly HashSet<int> onceKeys = new HashSet<int>();
        public static bool Echo = true;
        private static void Add(string level, string text)
        {
            lock (Lines) Lines.Add((level, text));
            if (Echo) Console.WriteLine($"[{level}] {text}");
        }
        public static void Message(string text) => Add("Message", text);
        public static void Warning(string text) => Add("Warning", text);
        public static void Error(string text) => Add("Error", text);
        public static void ErrorOnce(string text, int key) { if (onceKeys.Add(key)) Error(text); }
        public static void WarningOnce(string text, int key) { if (onceKeys.Add(key)) Warning(text); }
        public static bool Has(string level, string part) { lock (Lines) return Lines.Any(l => l.level == level && l.text != null && l.text.Contains(part)); }
    }

    public struct NamedArgument
    {
        public object arg;
        public string label;
        public NamedArgument(object arg, string label) { this.arg = arg; this.label = label; }
        public static implicit operator NamedArgument(string s) => new NamedArgument(s, null);
        public static implicit operator NamedArgument(int v) => new NamedArgument(v, null);
        public static implicit operator NamedArgument(float v) => new NamedArgument(v, null);
        public static implicit operator NamedArgument(TaggedString s) => new NamedArgument(s.RawText, null);
        public static implicit operator NamedArgument(Thing t) => new NamedArgument(t, null);
        public static implicit operator NamedArgument(Def d) => new NamedArgument(d, null);
        public static implicit operator NamedArgument(RimWorld.Faction f) => new NamedArgument(f, null);
        public override string ToString() => arg is Thing t ? t.LabelShort : arg?.ToString() ?? "";
    }

    public struct TaggedString
    {
        private readonly string text;
        public TaggedString(string text) { this.text = text; }
        public string RawText => text ?? "";
        public string Resolve() => RawText;
        public string ToLower() => RawText.ToLower();
        public int Length => RawText.Length;
        public bool NullOrEmpty() => string.IsNullOrEmpty(text);
        public TaggedString CapitalizeFirst() => new TaggedString(RawText.CapitalizeFirst());
        /// <summary>
        /// Colorize returns the text unchanged here, unlike the game, which wraps it in a color
        /// tag.
        /// </summary>
        public TaggedString Colorize(UnityEngine.Color c) => this;
        public static implicit operator string(TaggedString s) => s.RawText;
        public static implicit operator TaggedString(string s) => new TaggedString(s);
        public static TaggedString operator +(TaggedString a, string b) => new TaggedString(a.RawText + b);
        public static TaggedString operator +(string a, TaggedString b) => new TaggedString(a + b.RawText);
        public static TaggedString operator +(TaggedString a, TaggedString b) => new TaggedString(a.RawText + b.RawText);
        public override string ToString() => RawText;
    }

    /// <summary>The project ships no language files: a key translates to itself followed by its arguments.</summary>
    public static partial class Translator
    {
        private static string Join(string key, IEnumerable<object> args)
        {
            var list = args.Select(a => a is NamedArgument n ? n.ToString() : a is Thing t ? t.LabelShort : a?.ToString() ?? "").ToList();
            return list.Count == 0 ? key : key + "(" + string.Join(", ", list) + ")";
        }
        public static TaggedString Translate(this string key) => new TaggedString(key);
        public static TaggedString Translate(this string key, params NamedArgument[] args) => new TaggedString(Join(key, args.Cast<object>()));
        /// <summary>
        /// Always false here, whereas the game reports true for keys in the active language data.
        /// </summary>
        public static bool CanTranslate(this string key) => false;
        public static string TranslateSimple(this string key) => key;
        public static bool TryTranslate(this string key, out TaggedString result) { result = key; return false; }
        public static TaggedString Named(this object arg, string label) => new TaggedString(arg?.ToString());
    }

    public static partial class GenText
    {
        public static int StableStringHash(string str) { if (str == null) return 0; int num = 23; foreach (char c in str) num = num * 31 + c; return num; }
        public static bool EnumerableNullOrEmpty<T>(this IEnumerable<T> e) => e == null || !e.Any();
        public static string CapitalizeFirst(this string s) => string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        public static bool NullOrEmpty(this string s) => string.IsNullOrEmpty(s);
        public static bool NullOrEmpty<T>(this ICollection<T> c) => c == null || c.Count == 0;
        public static string ToStringPercent(this float f) => (f * 100f).ToString("F0") + "%";
        public static string ToStringPercent(this float f, string format) => (f * 100f).ToString(format) + "%";
        public static string ToCommaList(this IEnumerable<string> items) => string.Join(", ", items);
        public static string ToLineList(this IEnumerable<string> entries, string prefix = null) => string.Join("\n", entries.Select(e => prefix + e));
        /// <summary>
        /// useAnd is ignored and items are only comma-joined, unlike the game, which puts "and"
        /// before the last item.
        /// </summary>
        public static string ToCommaList(this IEnumerable<string> items, bool useAnd) => string.Join(", ", items);
        /// <summary>
        /// The text comes back whole whatever the width, unlike the game, which cuts it to fit.
        /// </summary>
        public static string Truncate(this string s, float width, Dictionary<string, string> cache = null) => s;
        public static string Colorize(this string s, UnityEngine.Color c) => s;
        /// <summary>
        /// FloatOne, FloatTwo, PercentOne and PercentTwo all fall to "0.##" here with no percent
        /// sign, unlike the game's fixed decimals and percents.
        /// </summary>
        public static string ToStringByStyle(this float f, ToStringStyle style) => style == ToStringStyle.PercentZero ? f.ToStringPercent() : f.ToString(style == ToStringStyle.Integer ? "F0" : "0.##");
        /// <summary>An offset shows its sign, e.g. "+0.5".</summary>
        public static string ToStringByStyle(this float f, ToStringStyle style, ToStringNumberSense numberSense) => (numberSense == ToStringNumberSense.Offset && f > 0f ? "+" : "") + f.ToStringByStyle(style);
    }

    public enum ToStringNumberSense { Undefined, Absolute, Offset, Factor }

    public enum ToStringStyle { Integer, FloatOne, FloatTwo, FloatMaxTwo, PercentZero, PercentOne, PercentTwo }
}
