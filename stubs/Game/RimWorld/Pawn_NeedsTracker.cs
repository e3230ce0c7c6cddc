// Stand-in for the host game's Pawn_NeedsTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_NeedsTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_NeedsTracker() { }
        public Pawn_NeedsTracker(Pawn pawn) : this() { this.pawn = pawn; mood = new Need_Mood(pawn); rest = new Need_Rest(pawn) { def = NeedDefOf.Rest }; }
        public virtual void ExposeData() { }
    }
}
