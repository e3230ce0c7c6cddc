// Stand-in for the host game's UI screen size (Verse.UI).
using UnityEngine;

namespace Verse
{
    public static partial class UI
    {
        public static void RotateAroundPivot(float angle, Vector2 center) { }
        public static int screenWidth => Screen.width;
        public static int screenHeight => Screen.height;
        /// <summary>The map cell under the mouse: the stand-in's map view shows cell (x, z) at mouse (x, y).</summary>
        public static IntVec3 MouseCell() => new IntVec3((int)Input.mousePosition.x, 0, (int)Input.mousePosition.y);
    }
}
