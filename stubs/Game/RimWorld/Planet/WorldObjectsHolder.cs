// Stand-in for the host game's WorldObjectsHolder: the objects on the world map.
using System.Collections.Generic;
using System.Linq;

namespace RimWorld.Planet
{
    public partial class WorldObjectsHolder
    {
        private readonly List<WorldObject> worldObjects = new List<WorldObject>();
        public List<WorldObject> AllWorldObjects => worldObjects;
        public List<Settlement> Settlements => worldObjects.OfType<Settlement>().ToList();
        public List<Caravan> Caravans => worldObjects.OfType<Caravan>().ToList();
        /// <summary>
        /// A duplicate is skipped silently and no spawn setup runs, whereas the game logs an error
        /// and spawns the object.
        /// </summary>
        public void Add(WorldObject o) { if (!worldObjects.Contains(o)) worldObjects.Add(o); }
        public void Remove(WorldObject o) => worldObjects.Remove(o);
        public Settlement SettlementAt(int tile) => Settlements.FirstOrDefault(s => s.Tile == tile);
        public WorldObject WorldObjectAt(int tile) => worldObjects.FirstOrDefault(s => s.Tile == tile);
    }
}
