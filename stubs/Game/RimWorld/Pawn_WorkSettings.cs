// Stand-in for the host game's Pawn_WorkSettings: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_WorkSettings : IExposable
    {
        public Pawn pawn;
        public Pawn_WorkSettings() { }
        public Pawn_WorkSettings(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
