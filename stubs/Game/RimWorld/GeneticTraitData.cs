// Stand-in for the host game's gene data (GeneticTraitData, Aptitude).
using Verse;

namespace RimWorld
{
    public partial class GeneticTraitData
    {
        public TraitDef def;
        public int degree;
    }

    public partial class Aptitude
    {
        public SkillDef skill;
        public int level;
    }
}
