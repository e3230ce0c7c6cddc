// Stand-in for the host game's ReservationUtility: nothing is reserved in the stand-in, so reaching is enough.
namespace Verse.AI
{
    public static partial class ReservationUtility
    {
        public static bool CanReserveAndReach(this Pawn p, LocalTargetInfo target, PathEndMode peMode, Danger maxDanger, int maxPawns = 1, int stackCount = -1, object layer = null, bool ignoreOtherReservations = false) =>
            p.CanReach(target, peMode, maxDanger);
        public static bool CanReserve(this Pawn p, LocalTargetInfo target, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool ignoreOtherReservations = false) => true;
    }
}
