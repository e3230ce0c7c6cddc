// Stand-in for the host game's map odds and ends (MapInfo, ExitMapGrid, MapTemperature, WealthWatcher).
namespace Verse
{
    public partial class MapInfo
    {
        public IntVec3 Size => map.Size;
        private readonly Map map;
        public MapInfo(Map map) { this.map = map; }
        public int Tile => 0;
        public RimWorld.Planet.MapParent parent;
    }

    public partial class ExitMapGrid
    {
        private readonly Map map;
        public ExitMapGrid(Map map) { this.map = map; }
        public bool IsExitCell(IntVec3 c) => c.x == 0 || c.z == 0 || c.x == map.Size.x - 1 || c.z == map.Size.z - 1;
        public bool MapUsesExitGrid => true;
    }

    public partial class MapTemperature
    {
        private readonly Map map;
        public MapTemperature(Map map) { this.map = map; }
        /// <summary>
        /// Fixed at 21 in this stub, unlike the game, which works out both temperatures from the
        /// map's tile and the time of year.
        /// </summary>
        public float OutdoorTemp => 21f;
        public float SeasonalTemp => 21f;
    }

    public partial class WealthWatcher
    {
        private readonly Map map;
        public WealthWatcher(Map map) { this.map = map; }
        public float WealthTotal => 10000f;
    }
}
