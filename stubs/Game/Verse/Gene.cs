// Stand-in for the host game's genes (GeneDef, Gene).
using Verse.AI;
using RimWorld;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Verse
{
    public partial class GeneDef : Def
    {
        public List<GeneticTraitData> forcedTraits;
        public List<GeneticTraitData> suppressedTraits;
        public List<Aptitude> aptitudes;
        /// <summary>
        /// Always 0 here; the game adds up the levels of the aptitudes for the skill.
        /// </summary>
        public int AptitudeFor(SkillDef skill) => 0;
    }

    public partial class Gene : IExposable
    {
        public GeneDef def;
        public Pawn pawn;
        public virtual bool Active
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => true;
        }
        public virtual void ExposeData() { }
    }
}
