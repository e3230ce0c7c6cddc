// Stand-in for the host game's tutor lessons (LessonAutoActivator, OpportunityType).
using Verse;

namespace RimWorld
{
    public enum OpportunityType : byte { GoodToKnow, Important, Critical }

    public static partial class LessonAutoActivator
    {
        public static void TeachOpportunity(ConceptDef conc, OpportunityType opp) { }
    }
}
