// Stand-in for the host game's Pawn_IdeoTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_IdeoTracker : IExposable
    {
        public float Certainty => 1f;
        public void Debug_ReduceCertainty(float amount) { }
        public Pawn pawn;
        public Pawn_IdeoTracker() { }
        public Pawn_IdeoTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
