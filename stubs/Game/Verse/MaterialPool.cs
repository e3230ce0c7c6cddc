// Stand-in for the host game's material cache (MaterialPool): one blank material per texture, shader and colour.
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public static partial class MaterialPool
    {
        private static readonly Dictionary<(Texture2D, Shader, Color), Material> cache = new Dictionary<(Texture2D, Shader, Color), Material>();
        public static Material MatFrom(Texture2D srcTex, Shader shader, Color color)
        {
            if (!cache.TryGetValue((srcTex, shader, color), out Material m))
                cache[(srcTex, shader, color)] = m = new Material(shader) { mainTexture = srcTex, color = color, name = srcTex?.name };
            return m;
        }
    }
}
