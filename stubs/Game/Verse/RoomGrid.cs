// Stand-in for the host game's room building: rooms are flood-filled areas between impassable things, rebuilt when those change.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Verse
{
    public static partial class RoomGrid
    {
        /// <summary>The stand-in's fixed outdoor temperature; new indoor rooms start at it.</summary>
        public static float OutdoorTemperature = 21f;

        private sealed class Rooms
        {
            public string layout;
            public readonly Dictionary<IntVec3, Room> byCell = new Dictionary<IntVec3, Room>();
        }
        private static readonly ConditionalWeakTable<Map, Rooms> rooms = new ConditionalWeakTable<Map, Rooms>();

        public static Room RoomAt(IntVec3 c, Map map)
        {
            if (map == null || c.Impassable(map)) return null;
            string layout = string.Join(";", map.listerThings.AllThings.Where(t => t.def.passability == Traversability.Impassable).Select(t => t.OccupiedRect()).Select(r => $"{r.minX},{r.minZ},{r.maxX},{r.maxZ}").OrderBy(x => x));
            Rooms old = rooms.TryGetValue(map, out Rooms r) ? r : null;
            if (old == null || old.layout != layout)
            {
                Rooms built = Build(map, layout, old);
                rooms.AddOrUpdate(map, built);
                return built.byCell.TryGetValue(c, out Room room) ? room : null;
            }
            return old.byCell.TryGetValue(c, out Room found) ? found : null;
        }

        /// <summary>Flood-fills the passable cells; a new room keeps the temperature of the old room that held its first cell.</summary>
        private static Rooms Build(Map map, string layout, Rooms old)
        {
            Rooms result = new Rooms { layout = layout };
            for (int x = 0; x < map.Size.x; x++)
                for (int z = 0; z < map.Size.z; z++)
                {
                    IntVec3 start = new IntVec3(x, 0, z);
                    if (result.byCell.ContainsKey(start) || start.Impassable(map)) continue;
                    Room room = new Room();
                    Queue<IntVec3> open = new Queue<IntVec3>();
                    open.Enqueue(start);
                    result.byCell[start] = room;
                    while (open.Count > 0)
                    {
                        IntVec3 c = open.Dequeue();
                        room.cells.Add(c);
                        if (c.x == 0 || c.z == 0 || c.x == map.Size.x - 1 || c.z == map.Size.z - 1) room.touchesMapEdge = true;
                        foreach (IntVec3 d in new[] { IntVec3.North, IntVec3.South, IntVec3.East, IntVec3.West })
                        {
                            IntVec3 n = c + d;
                            // Doors and other passable buildings are filled through here, so one
                            // door joins the areas on its two sides into a single room; the game
                            // gives each door a room of its own.
                            if (!n.InBounds(map) || result.byCell.ContainsKey(n) || n.Impassable(map)) continue;
                            result.byCell[n] = room;
                            open.Enqueue(n);
                        }
                    }
                    if (old != null && old.byCell.TryGetValue(start, out Room before)) room.Temperature = before.Temperature;
                }
            return result;
        }
    }
}
