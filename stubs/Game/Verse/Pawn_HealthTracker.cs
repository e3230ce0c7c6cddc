// Stand-in for the host game's Pawn_HealthTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public partial class Pawn_HealthTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_HealthTracker() { }
        public HediffSet hediffSet;
        public Pawn_HealthTracker(Pawn pawn) : this() { this.pawn = pawn; hediffSet = new HediffSet(pawn); }
        public virtual void ExposeData() { }
    }
}
