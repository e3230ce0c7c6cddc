// Stand-in for the host game's Thought_MemorySocial: a memory about another pawn that moves opinion.
using Verse;

namespace RimWorld
{
    public partial class Thought_MemorySocial : Thought_Memory
    {
        public Pawn OtherPawn() => otherPawn;
        public float opinionOffset;
        public virtual float OpinionOffset() => opinionOffset;
    }
}
