// Stand-in for the host game's Pawn_InteractionsTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_InteractionsTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_InteractionsTracker() { }
        public Pawn_InteractionsTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
