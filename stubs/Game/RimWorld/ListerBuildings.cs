// Stand-in for the host game's building lister (ListerBuildings): the colony's buildings on a map, by def.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class ListerBuildings
    {
        public List<Building> allBuildingsColonist => map.listerThings.AllThings.OfType<Building>().Where(b => b.Faction != null && b.Faction.IsPlayer).ToList();
        private readonly Map map;
        public ListerBuildings(Map map) { this.map = map; }
        public List<Building> AllBuildingsColonistOfDef(ThingDef def) =>
            map.listerThings.AllThings.OfType<Building>().Where(b => b.def == def && b.Faction != null && b.Faction.IsPlayer).ToList();
    }
}
