// Stand-in for the host game's ReachabilityUtility: the stand-in map has no walls, so any target on the pawn's map is reachable.
using Verse;

namespace Verse.AI
{
    public static partial class ReachabilityUtility
    {
        public static bool CanReach(this Pawn pawn, LocalTargetInfo dest, PathEndMode peMode, Danger maxDanger, bool canBashDoors = false, bool canBashFences = false, TraverseMode mode = TraverseMode.ByPawn) =>
            pawn != null && pawn.Spawned && dest.IsValid && (!dest.HasThing || dest.Thing.Map == pawn.Map) && dest.Cell.InBounds(pawn.Map);
    }
}
