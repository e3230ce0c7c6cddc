// Stand-in for the host game's world overlays (GenDraw): drawn field edges are recorded with their color.
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public static partial class GenDraw
    {
        /// <summary>Every field edge drawn, in order.</summary>
        public static readonly List<(List<IntVec3> cells, Color color)> FieldEdgesDrawn = new List<(List<IntVec3>, Color)>();
        public static void DrawFieldEdges(List<IntVec3> cells, Color color, float? altOffset = null) => FieldEdgesDrawn.Add((cells, color));
    }
}
