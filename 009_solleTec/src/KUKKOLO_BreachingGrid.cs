using RimWorld;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace solleTec
{
    /// <summary>
    /// A breaching grid that hands back the breach path it finds instead of only marking it, so
    /// the entry cell search can compare the costs of paths from several edge cells.
    /// </summary>
    public class KUKKOLO_BreachingGrid : BreachingGrid
    {
        public KUKKOLO_BreachingGrid(Map map, Lord perceivingLord) : base(map, perceivingLord)
        {
        }

        /// <summary>
        /// The path from start to dest through anything that can be destroyed on the way; never
        /// null (a path not found has Found false).
        /// </summary>
        public PawnPath CreateBreachPathPlus(IntVec3 start, IntVec3 dest, int breachRadius, int walkMargin, bool useAvoidGrid, Map map)
        {
            if (!start.InBounds(map) || !dest.InBounds(map))
            {
                return PawnPath.NotFound;
            }
            return map.pathFinder.FindPath(start, dest, TraverseParms.For(TraverseMode.PassAllDestroyableThings), PathEndMode.OnCell);
        }
    }
}
