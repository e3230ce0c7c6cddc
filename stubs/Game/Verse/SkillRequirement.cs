// Stand-in for the host game's recipe skill requirement (SkillRequirement).
using RimWorld;

namespace Verse
{
    public partial class SkillRequirement
    {
        public SkillDef skill;
        public int minLevel;
        public bool PawnSatisfies(Pawn pawn) => true;
    }
}
