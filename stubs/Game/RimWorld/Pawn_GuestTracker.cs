// Stand-in for the host game's Pawn_GuestTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_GuestTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_GuestTracker() { }
        public Pawn_GuestTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
