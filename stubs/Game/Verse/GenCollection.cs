// Stand-in for the host game's collection helpers (GenCollection).
using System.Collections.Generic;

namespace Verse
{
    public static partial class GenCollection
    {
        public static IEnumerable<T> YieldSingle<T>(this T val) { yield return val; }
        public static T Pop<T>(this List<T> list) { T last = list[list.Count - 1]; list.RemoveAt(list.Count - 1); return last; }
        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items) { foreach (T item in items) set.Add(item); }
    }
}
