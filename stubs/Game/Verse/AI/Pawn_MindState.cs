// Stand-in for the host game's Pawn_MindState: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;

namespace Verse.AI
{
    public partial class Pawn_MindState : IExposable
    {
        public Pawn pawn;
        public Pawn_MindState() { }
        public Pawn_MindState(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
