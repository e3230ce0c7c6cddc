// Stand-in for the RimPsyche mod's personality comp, its tracker and its cache lookup.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;

namespace Maux36.RimPsyche
{
    /// <summary>A pawn's personality: facet values by def name on a 0..100 scale, 50 when unset.</summary>
    public class PersonalityTracker
    {
        public readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public float GetPersonality(string defName) => values.TryGetValue(defName, out float v) ? v : 50f;
    }

    public class CompPsyche : ThingComp
    {
        public PersonalityTracker personality = new PersonalityTracker();
    }

    public static class PsycheCacheManager
    {
        public static CompPsyche GetCompPsycheCached(Pawn pawn) => pawn?.GetComp<CompPsyche>();
    }

    /// <summary>The conversation interaction; its hook applies the talk's outcome to both pawns.</summary>
    public class InteractionWorker_StartConversation : InteractionWorker
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InteractionHook(Pawn initiator, Pawn recipient, float alignment, float initOpinionOffset, float reciOpinionOffset) { }
    }
}
