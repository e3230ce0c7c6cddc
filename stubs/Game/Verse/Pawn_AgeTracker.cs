// Stand-in for the host game's Pawn_AgeTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public partial class Pawn_AgeTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_AgeTracker() { }
        public Pawn_AgeTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
