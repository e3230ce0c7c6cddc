// Stand-in for the host game's view checks (GenView): motes only spawn on the current map, in view.
using UnityEngine;

namespace Verse
{
    public static partial class GenView
    {
        public static bool ShouldSpawnMotesAt(this Vector3 loc, Map map, bool drawOffscreen = true) =>
            map == Find.CurrentMap && Find.CameraDriver.CurrentViewRect.ExpandedBy(5).Contains(loc.ToIntVec3());
        public static bool ShouldSpawnMotesAt(this IntVec3 loc, Map map, bool drawOffscreen = true) => ShouldSpawnMotesAt(loc.ToVector3Shifted(), map, drawOffscreen);
    }
}
