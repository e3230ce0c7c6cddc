// Stand-in for the host game's ThoughtWorker: decides a situational thought's state for a pawn.
using Verse;

namespace RimWorld
{
    public abstract partial class ThoughtWorker
    {
        public ThoughtDef def;
        public ThoughtState CurrentState(Pawn p) => CurrentStateInternal(p);
        protected abstract ThoughtState CurrentStateInternal(Pawn p);
    }
}
