// Stand-in for the host game's map grids (ThingGrid, EdificeGrid): the things in a cell, and the building standing in it.
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class ThingGrid
    {
        private readonly Map map;
        public ThingGrid(Map map) { this.map = map; }
        public List<Thing> ThingsListAt(IntVec3 c) => map.listerThings.AllThings.Where(t => t.Position == c).ToList();
    }

    public partial class EdificeGrid
    {
        private readonly Map map;
        public EdificeGrid(Map map) { this.map = map; }
        public Building this[IntVec3 c] => map.listerThings.AllThings.OfType<Building>().FirstOrDefault(b => b.Position == c);
    }
}
