// Stand-in for the host game's Pawn_CarryTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public partial class Pawn_CarryTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_CarryTracker() { }
        public Pawn_CarryTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
