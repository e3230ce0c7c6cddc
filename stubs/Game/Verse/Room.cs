// Stand-in for the host game's rooms (Room, RegionType, RegionAndRoomQuery): a thing's room is not looked up; a cell's room is its area closed in by impassable things (RoomGrid).
using System.Collections.Generic;

namespace Verse
{
    public enum RegionType { None = 0, ImpassableFreeAirExchange = 1, Normal = 2, Portal = 4, Fence = 8, Set_Passable = 14, Set_All = 15 }

    /// <summary>Passable cells closed in by impassable things; one reaching the map edge is outdoors.</summary>
    public partial class Room
    {
        public readonly List<IntVec3> cells = new List<IntVec3>();
        public bool touchesMapEdge;
        private float temperature = RoomGrid.OutdoorTemperature;
        public IEnumerable<IntVec3> Cells => cells;
        public int CellCount => cells.Count;
        public bool UsesOutdoorTemperature => touchesMapEdge;
        public float Temperature
        {
            get => UsesOutdoorTemperature ? RoomGrid.OutdoorTemperature : temperature;
            set { if (!UsesOutdoorTemperature) temperature = value; }
        }
    }

    public static partial class RegionAndRoomQuery
    {
        public static Room GetRoom(this Thing thing, RegionType allowedRegionTypes = RegionType.Set_Passable) => null;
        public static Room GetRoom(this IntVec3 loc, Map map, RegionType allowedRegionTypes = RegionType.Set_Passable) => RoomGrid.RoomAt(loc, map);
    }

    public static partial class GridsUtility
    {
        public static float GetTemperature(this IntVec3 loc, Map map) => loc.GetRoom(map)?.Temperature ?? RoomGrid.OutdoorTemperature;
    }
}
