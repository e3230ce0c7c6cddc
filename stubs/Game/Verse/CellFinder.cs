// Stand-in for the host game's CellFinder: a random standable cell near a root cell.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public static partial class CellFinder
    {
        /// <summary>
        /// Ignores radius and validator, returning root or the map centre; RimWorld picks a random
        /// walkable cell nearby.
        /// </summary>
        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius, System.Predicate<IntVec3> extraValidator = null) => root.InBounds(map) ? root : map.Center;
        public static bool TryRandomClosewalkCellNear(IntVec3 root, Map map, int radius, out IntVec3 result, Predicate<IntVec3> extraValidator = null)
        {
            List<IntVec3> cells = new List<IntVec3>();
            for (int x = root.x - radius; x <= root.x + radius; x++)
                for (int z = root.z - radius; z <= root.z + radius; z++)
                {
                    IntVec3 c = new IntVec3(x, 0, z);
                    if (c.DistanceTo(root) <= radius && c.Standable(map) && (extraValidator == null || extraValidator(c))) cells.Add(c);
                }
            return cells.TryRandomElement(out result) || Fail(out result);
        }

        private static bool Fail(out IntVec3 result) { result = IntVec3.Invalid; return false; }
    }
}
