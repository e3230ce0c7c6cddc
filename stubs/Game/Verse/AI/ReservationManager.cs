// Stand-in for the host game's reservations (ReservationManager, PawnDestinationReservationManager): who claimed which target.
using System.Collections.Generic;
using System.Linq;

namespace Verse.AI
{
    public partial class ReservationManager
    {
        private readonly Map map;
        private readonly List<Reservation> reservations = new List<Reservation>();
        public List<Reservation> ReservationsReadOnly => reservations;
        public ReservationManager(Map map) { this.map = map; }
        public bool Reserve(Pawn claimant, Job job, LocalTargetInfo target, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool errorOnFailed = true, bool ignoreOtherReservations = false, bool canReserversStartJobs = false)
        {
            // maxPawns, stackCount and layer are ignored here. Any other claimant on the same
            // target blocks the reservation, while the game lets up to maxPawns claimants share
            // it.
            if (!ignoreOtherReservations && reservations.Any(r => r.Claimant != claimant && SameTarget(r.Target, target))) return false;
            reservations.Add(new Reservation { Claimant = claimant, Job = job, Target = target });
            return true;
        }
        public bool CanReserve(Pawn claimant, LocalTargetInfo target, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool ignoreOtherReservations = false) =>
            ignoreOtherReservations || !reservations.Any(r => r.Claimant != claimant && SameTarget(r.Target, target));
        public bool ReservedBy(LocalTargetInfo target, Pawn claimant, Job job = null) => reservations.Any(r => r.Claimant == claimant && SameTarget(r.Target, target));
        public bool IsReservedByAnyoneOf(LocalTargetInfo target, RimWorld.Faction faction) => reservations.Any(r => r.Claimant.Faction == faction && SameTarget(r.Target, target));
        public Pawn FirstRespectedReserver(LocalTargetInfo target, Pawn claimant, ReservationLayerDef layer = null) => reservations.Where(r => SameTarget(r.Target, target)).Select(r => r.Claimant).FirstOrDefault(p => p != claimant);
        public void Release(LocalTargetInfo target, Pawn claimant, Job job) => reservations.RemoveAll(r => r.Claimant == claimant && SameTarget(r.Target, target));
        public void ReleaseAllClaimedBy(Pawn claimant) => reservations.RemoveAll(r => r.Claimant == claimant);
        public IEnumerable<LocalTargetInfo> AllReservedThings() => reservations.Select(r => r.Target);
        private static bool SameTarget(LocalTargetInfo a, LocalTargetInfo b) => a.HasThing ? a.Thing == b.Thing : !b.HasThing && a.Cell == b.Cell;
    }

    public partial class Reservation
    {
        public Pawn Claimant;
        public Job Job;
        public LocalTargetInfo Target;
    }

    public partial class PawnDestinationReservationManager
    {
        /// <summary>
        /// Both members do nothing here: no cell is claimed, and every cell can be reserved. The
        /// game's destination manager refuses a cell that another pawn has claimed.
        /// </summary>
        public void Reserve(Pawn p, Job job, IntVec3 loc) { }
        public bool CanReserve(IntVec3 c, Pawn searcher, bool draftedOnly = false) => true;
    }
}
