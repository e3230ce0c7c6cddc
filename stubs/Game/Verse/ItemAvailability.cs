// Stand-in for the host game's ItemAvailability: whether enough of a def lies on the map.
using System.Linq;

namespace Verse
{
    public partial class ItemAvailability
    {
        private readonly Map map;
        public ItemAvailability(Map map) { this.map = map; }
        public bool ThingsAvailableAnywhere(ThingDef need, int amount, Pawn pawn) => map.listerThings.ThingsOfDef(need).Sum(t => t.stackCount) >= amount;
    }
}
