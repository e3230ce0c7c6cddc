// Stand-in for the host game's ThoughtUtility: which trait of a pawn nullifies a thought.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public static partial class ThoughtUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Trait NullifyingTrait(ThoughtDef def, Pawn pawn)
        {
            if (def.nullifyingTraits != null)
                foreach (TraitDef t in def.nullifyingTraits) if (pawn.story.traits.HasTrait(t)) return pawn.story.traits.GetTrait(t);
            return null;
        }
    }
}
