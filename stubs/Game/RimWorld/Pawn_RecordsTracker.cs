// Stand-in for the host game's Pawn_RecordsTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_RecordsTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_RecordsTracker() { }
        public Pawn_RecordsTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
