// Stand-in for the host game's Pawn_JobTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;

namespace Verse.AI
{
    public partial class Pawn_JobTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_JobTracker() { }
        public Pawn_JobTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
