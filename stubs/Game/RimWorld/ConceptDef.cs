// Stand-in for the host game's learning concepts (ConceptDef, PlayerKnowledgeDatabase, KnowledgeAmount).
using Verse;

namespace RimWorld
{
    public partial class ConceptDef : Def { }

    public enum KnowledgeAmount { Total }

    public static partial class PlayerKnowledgeDatabase
    {
        public static void KnowledgeDemonstrated(ConceptDef conc, KnowledgeAmount know) { }
    }
}
