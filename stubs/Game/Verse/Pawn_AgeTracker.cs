// Stand-in for the host game's Pawn_AgeTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public partial class Pawn_AgeTracker : IExposable
    {
        public long ageBiologicalTicksInt = 30L * 3600000L;
        public int AgeBiologicalYears => (int)(ageBiologicalTicksInt / 3600000L);
        public Pawn pawn;
        public Pawn_AgeTracker() { }
        public Pawn_AgeTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public LifeStageDef CurLifeStage { get; set; }
        public virtual void ExposeData() { }
    }
}
