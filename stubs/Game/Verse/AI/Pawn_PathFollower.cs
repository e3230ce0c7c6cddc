// Stand-in for the host game's Pawn_PathFollower: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;

namespace Verse.AI
{
    public partial class Pawn_PathFollower : IExposable
    {
        public LocalTargetInfo Destination => destination;
        public LocalTargetInfo destination = LocalTargetInfo.Invalid;
        private PathEndMode peMode;
        private bool moving;
        public bool Moving => moving;
        public void StartPath(LocalTargetInfo dest, PathEndMode peMode) { destination = dest; this.peMode = peMode; moving = dest.IsValid; }
        /// <summary>The host's pather tick: one cell a tick toward the destination; on arrival it stops (keeping the destination) and the job driver hears of it.</summary>
        public void PatherTick()
        {
            if (!moving || !pawn.Spawned) return;
            IntVec3 c = destination.Cell;
            bool arrived = peMode == PathEndMode.OnCell ? pawn.Position == c : pawn.Position.AdjacentTo8WayOrInside(c);
            if (arrived)
            {
                moving = false;
                pawn.jobs?.curDriver?.Notify_PatherArrived();
                return;
            }
            pawn.Position = new IntVec3(pawn.Position.x + System.Math.Sign(c.x - pawn.Position.x), 0, pawn.Position.z + System.Math.Sign(c.z - pawn.Position.z));
        }
        public Pawn pawn;
        public Pawn_PathFollower() { }
        public Pawn_PathFollower(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
