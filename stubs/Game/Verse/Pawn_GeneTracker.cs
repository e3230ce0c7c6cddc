// Stand-in for the host game's Pawn_GeneTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public partial class Pawn_GeneTracker : IExposable
    {
        public bool HasGene(GeneDef geneDef) => genes.Any(g => g.def == geneDef);
        /// <summary>
        /// This stub keeps one gene list, where the game keeps endogenes and xenogenes apart.
        /// </summary>
        private List<Gene> genes = new List<Gene>();
        public List<Gene> GenesListForReading => genes;
        public XenotypeDef Xenotype;
        public Pawn pawn;
        public Pawn_GeneTracker() { }
        public Pawn_GeneTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
