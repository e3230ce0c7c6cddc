// Stand-in for the host game's roofs (RoofDef, RoofGrid).
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class RoofDef : Def
    {
        public bool isThickRoof;
        public bool isNatural;
    }
}

namespace Verse
{
    public partial class RoofGrid
    {
        public bool Roofed(int x, int z) => Roofed(new IntVec3(x, 0, z));
        private readonly Map map;
        private readonly Dictionary<IntVec3, RimWorld.RoofDef> roofs = new Dictionary<IntVec3, RimWorld.RoofDef>();
        public RoofGrid(Map map) { this.map = map; }
        /// <summary>
        /// Unset cells, even off the map, give null here; the game reads a per-cell array.
        /// </summary>
        public RimWorld.RoofDef RoofAt(IntVec3 c) => roofs.TryGetValue(c, out RimWorld.RoofDef r) ? r : null;
        public RimWorld.RoofDef RoofAt(int x, int z) => RoofAt(new IntVec3(x, 0, z));
        public bool Roofed(IntVec3 c) => RoofAt(c) != null;
        public void SetRoof(IntVec3 c, RimWorld.RoofDef def) { if (def == null) roofs.Remove(c); else roofs[c] = def; }
    }
}
