// Stand-in for the host game's mesh cache (MeshPool): blank meshes named by their size.
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public static partial class MeshPool
    {
        private static readonly Dictionary<Vector2, Mesh> planes = new Dictionary<Vector2, Mesh>();
        public static readonly Mesh plane08 = GridPlane(new Vector2(0.8f, 0.8f));
        public static readonly Mesh plane10 = GridPlane(Vector2.one);
        public static Mesh GridPlane(Vector2 size)
        {
            if (!planes.TryGetValue(size, out Mesh m)) planes[size] = m = new Mesh { name = $"plane {size.x}x{size.y}" };
            return m;
        }
    }
}
