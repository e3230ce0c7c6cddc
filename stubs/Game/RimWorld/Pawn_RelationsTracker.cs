// Stand-in for the host game's Pawn_RelationsTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RimWorld
{
    public partial class Pawn_RelationsTracker : IExposable
    {
        /// <summary>
        /// This yields nothing here; in the game it lists pawns linked by relations.
        /// </summary>
        public IEnumerable<Pawn> PotentiallyRelatedPawns { get { yield break; } }
        public Pawn pawn;
        public Pawn_RelationsTracker() { }
        public Pawn_RelationsTracker(Pawn pawn) : this() { this.pawn = pawn; }
        private List<DirectPawnRelation> directRelations = new List<DirectPawnRelation>();
        public List<DirectPawnRelation> DirectRelations => directRelations;

        /// <summary>The sum of the opinion offsets of this pawn's memories about the other pawn, within -100..100.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int OpinionOf(Pawn other)
        {
            var memories = pawn?.needs?.mood?.thoughts?.memories?.Memories;
            if (memories == null || other == null || other == pawn) return 0;
            return Mathf.Clamp(Mathf.RoundToInt(memories.Where(m => m.otherPawn == other).Sum(m => m.CurStage?.baseOpinionOffset ?? 0f)), -100, 100);
        }

        /// <summary>
        /// This only appends here, whereas the game also notifies the relation's worker and the
        /// other pawn.
        /// </summary>
        public void AddDirectRelation(PawnRelationDef def, Pawn otherPawn) => directRelations.Add(new DirectPawnRelation(def, otherPawn, GenTicks.TicksGame));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveDirectRelation(PawnRelationDef def, Pawn otherPawn) => directRelations.RemoveAll(r => r.def == def && r.otherPawn == otherPawn);

        public Pawn GetFirstDirectRelationPawn(PawnRelationDef def, System.Predicate<Pawn> predicate = null) =>
            directRelations.FirstOrDefault(r => r.def == def && (predicate == null || predicate(r.otherPawn)))?.otherPawn;
        public virtual void ExposeData() { }
    }
}
