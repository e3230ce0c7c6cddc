// Stand-in for the host game's cell rectangle (CellRect): inclusive min/max cells.
namespace Verse
{
    public partial struct CellRect
    {
        public Rot4 GetClosestEdge(IntVec3 c) { int w = c.x - minX, e = maxX - c.x, s = c.z - minZ, n = maxZ - c.z, m = System.Math.Min(System.Math.Min(w, e), System.Math.Min(s, n)); return m == n ? Rot4.North : m == e ? Rot4.East : m == s ? Rot4.South : Rot4.West; }
        public static CellRect WholeMap(Map map) => new CellRect(0, 0, map.Size.x, map.Size.z);
        public int minX, maxX, minZ, maxZ;
        public CellRect(int minX, int minZ, int width, int height) { this.minX = minX; this.minZ = minZ; maxX = minX + width - 1; maxZ = minZ + height - 1; }
        public static CellRect FromLimits(int minX, int minZ, int maxX, int maxZ) => new CellRect { minX = minX, minZ = minZ, maxX = maxX, maxZ = maxZ };
        public CellRect ExpandedBy(int dist) => FromLimits(minX - dist, minZ - dist, maxX + dist, maxZ + dist);
        public bool Contains(IntVec3 c) => c.x >= minX && c.x <= maxX && c.z >= minZ && c.z <= maxZ;
        public IntVec3 ClosestCellTo(IntVec3 c) => new IntVec3(UnityEngine.Mathf.Clamp(c.x, minX, maxX), 0, UnityEngine.Mathf.Clamp(c.z, minZ, maxZ));
    }
}
