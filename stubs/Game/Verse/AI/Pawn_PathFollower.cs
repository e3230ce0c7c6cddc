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
        public LocalTargetInfo destination;
        public bool Moving => destination.IsValid;
        public void StartPath(LocalTargetInfo dest, PathEndMode peMode) { destination = dest; }
        public Pawn pawn;
        public Pawn_PathFollower() { }
        public Pawn_PathFollower(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
