// Stand-in for the host game's Pawn_SkillTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_SkillTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_SkillTracker() { }
        public Pawn_SkillTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
