// Stand-in for the host game's ListerFilthInHomeArea: the stand-in's home area is the whole map.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class ListerFilthInHomeArea
    {
        private readonly Map map;
        public ListerFilthInHomeArea(Map map) { this.map = map; }
        public List<Thing> FilthInHomeArea => map.listerThings.AllThings.Where(t => t.def.category == ThingCategory.Filth).ToList();
    }
}
