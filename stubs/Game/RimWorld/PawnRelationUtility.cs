// Stand-in for the host game's PawnRelationUtility: the relations one pawn holds to another.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public static partial class PawnRelationUtility
    {
        public static IEnumerable<PawnRelationDef> GetRelations(this Pawn me, Pawn other) =>
            me?.relations == null || other == null ? Enumerable.Empty<PawnRelationDef>() : me.relations.DirectRelations.Where(r => r.otherPawn == other).Select(r => r.def).Distinct().ToList();
    }
}
