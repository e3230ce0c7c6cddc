// Stand-in for the host game's GenGrid: the stand-in map has no walls, so every cell in bounds is standable.
namespace Verse
{
    public static partial class GenGrid
    {
        public static bool Standable(this IntVec3 c, Map map) => c.InBounds(map);
        public static bool Walkable(this IntVec3 c, Map map) => c.InBounds(map) && !c.Impassable(map);
        public static bool OnEdge(this IntVec3 c, Map map) => c.x == 0 || c.z == 0 || c.x == map.Size.x - 1 || c.z == map.Size.z - 1;
        public static bool WithinRegions(this IntVec3 c, IntVec3 other, Map map, int regionLookCount, Verse.AI.TraverseParms tp, RegionType traversableRegionTypes = RegionType.Set_Passable) => c.InBounds(map) && other.InBounds(map);
        /// <summary>Out of the map, or under a thing of impassable def.</summary>
        public static bool Impassable(this IntVec3 c, Map map) => !c.InBounds(map) || c.GetThingList(map).Exists(t => t.def.passability == Traversability.Impassable);
        public static bool InBounds(this UnityEngine.Vector3 v, Map map) => v.ToIntVec3().InBounds(map);
        /// <summary>A cell is filled when its edifice fills it completely.</summary>
        public static bool Filled(this IntVec3 c, Map map) { Building b = map.edificeGrid[c]; return b != null && b.def.fillPercent >= 1f; }
        public static RimWorld.Building_Door GetDoor(this IntVec3 c, Map map) => map.edificeGrid[c] as RimWorld.Building_Door;
        public static IntVec3 ClampInsideMap(this IntVec3 c, Map map) => new IntVec3(UnityEngine.Mathf.Clamp(c.x, 0, map.Size.x - 1), c.y, UnityEngine.Mathf.Clamp(c.z, 0, map.Size.z - 1));
    }
}
