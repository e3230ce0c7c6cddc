// Stand-in for the host game's TraitSet: the list of a pawn's traits.
using Verse.AI;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class TraitSet
    {
        /// <summary>
        /// suppressConflicts is dropped here and the call goes straight to the plain GainTrait.
        /// </summary>
        public void GainTrait(Trait trait, bool suppressConflicts) => GainTrait(trait);
        public List<Trait> TraitsSorted => allTraits.OrderBy(t => t.def.defName).ToList();
        protected Pawn pawn;
        public List<Trait> allTraits = new List<Trait>();
        public TraitSet(Pawn pawn) { this.pawn = pawn; }
        /// <summary>
        /// A duplicate trait is skipped silently here, where RimWorld logs a warning first.
        /// </summary>
        public void GainTrait(Trait trait) { trait.pawn = pawn; if (!HasTrait(trait.def)) allTraits.Add(trait); }
        public bool HasTrait(TraitDef tDef) => allTraits.Any(t => t.def == tDef);
        public Trait GetTrait(TraitDef tDef) => allTraits.FirstOrDefault(t => t.def == tDef);
    }
}
