// Stand-in for the host game's closest-thing search (GenClosest, ThingRequest).
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial struct ThingRequest
    {
        /// <summary>
        /// Reads only the def or the group, never both at once.
        /// </summary>
        public ThingDef singleDef;
        public ThingRequestGroup group;
        public static ThingRequest ForDef(ThingDef def) => new ThingRequest { singleDef = def };
        public static ThingRequest ForGroup(ThingRequestGroup group) => new ThingRequest { group = group };
    }

    public static partial class GenClosest
    {
        /// <summary>
        /// Takes no validator or priority getter, unlike the game's version of this search.
        /// </summary>
        public static Thing ClosestThing_Global(IntVec3 center, IEnumerable<Thing> searchSet, float maxDistance = 99999f) =>
            searchSet?.Where(t => t.Position.DistanceTo(center) <= maxDistance).OrderBy(t => t.Position.DistanceToSquared(center)).FirstOrDefault();
    }
}
