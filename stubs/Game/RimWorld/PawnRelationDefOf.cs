// Stand-in for the host game's PawnRelationDefOf: the core relations the parts name.
using Verse;

namespace RimWorld
{
    [DefOf]
    public static partial class PawnRelationDefOf
    {
        public static PawnRelationDef Bond;
    }
}
