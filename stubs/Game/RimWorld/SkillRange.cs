// Stand-in for the host game's SkillRange: a pawn kind's fixed skill levels.
using Verse;

namespace RimWorld
{
    public partial class SkillRange
    {
        private SkillDef skill;
        private IntRange range = IntRange.One;
        public SkillDef Skill => skill;
        public IntRange Range => range;
    }
}
