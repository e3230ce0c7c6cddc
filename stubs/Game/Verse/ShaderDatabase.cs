// Stand-in for the host game's shader set (ShaderDatabase): blank shaders by name.
using UnityEngine;

namespace Verse
{
    public static partial class ShaderDatabase
    {
        public static readonly Shader Cutout = Shader.Find("Map/Cutout");
        public static readonly Shader CutoutComplex = Shader.Find("Map/CutoutComplex");
        public static readonly Shader Transparent = Shader.Find("Map/Transparent");
    }
}
