// Stand-in for the host game's Pawn_RelationsTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_RelationsTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_RelationsTracker() { }
        public Pawn_RelationsTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
