// Stand-in for UnityEngine.AssetBundle: a placeholder bundle file lists its assets one per line as "<Type> <name>".
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        private string[] lines;

        /// <summary>Null when the file is missing, as Unity returns.</summary>
        public static AssetBundle LoadFromFile(string path) =>
            path != null && File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path), lines = File.ReadAllLines(path) } : null;

        /// <summary>One blank asset of type T per line naming that type.</summary>
        public T[] LoadAllAssets<T>() where T : Object, new() =>
            lines.Select(l => l.Trim().Split(' ', 2)).Where(p => p.Length == 2 && p[0] == typeof(T).Name).Select(p => new T { name = p[1] }).ToArray();
    }
}
