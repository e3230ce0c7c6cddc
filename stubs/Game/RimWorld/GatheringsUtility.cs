// Stand-in for the host game's GatheringsUtility: whether a cell belongs to a gathering around its spot.
using Verse;

namespace RimWorld
{
    public static partial class GatheringsUtility
    {
        public static bool InGatheringArea(IntVec3 cell, IntVec3 partySpot, Map map) => cell.InBounds(map) && partySpot.InBounds(map);
    }
}
