// Stand-in for the host game's cell queries (GridsUtility): the things on a cell, the cells a thing occupies.
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public static partial class GenAdj
    {
        /// <summary>The def's size laid out from the position along the rotated axes.</summary>
        public static CellRect OccupiedRect(this Thing t)
        {
            IntVec2 size = t.def?.size ?? IntVec2.One;
            int minX = int.MaxValue, minZ = int.MaxValue, maxX = int.MinValue, maxZ = int.MinValue;
            for (int i = 0; i < size.x; i++)
                for (int j = 0; j < size.z; j++)
                {
                    IntVec3 c = t.Position + new IntVec3(i - (size.x - 1) / 2, 0, j - (size.z - 1) / 2).RotatedBy(t.Rotation);
                    minX = System.Math.Min(minX, c.x); maxX = System.Math.Max(maxX, c.x); minZ = System.Math.Min(minZ, c.z); maxZ = System.Math.Max(maxZ, c.z);
                }
            return CellRect.FromLimits(minX, minZ, maxX, maxZ);
        }
    }

    public static partial class GridsUtility
    {
        public static List<Thing> GetThingList(this IntVec3 c, Map map) => map.listerThings.AllThings.Where(t => t.OccupiedRect().Contains(c)).ToList();
    }
}
