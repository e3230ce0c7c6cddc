// Stand-in for the host game's resource counter (ResourceCounter): the stack counts of a def on a map.
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class ResourceCounter
    {
        private readonly Map map;
        public ResourceCounter(Map map) { this.map = map; }
        public int GetCount(ThingDef rDef) => map.listerThings.AllThings.Where(t => t.def == rDef).Sum(t => t.stackCount);
    }
}
