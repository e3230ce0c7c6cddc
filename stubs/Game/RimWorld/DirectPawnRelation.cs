// Stand-in for the host game's DirectPawnRelation: one relation a pawn holds to another pawn.
using Verse;

namespace RimWorld
{
    public partial class DirectPawnRelation
    {
        public PawnRelationDef def;
        public Pawn otherPawn;
        public int startTicks;
        public DirectPawnRelation() { }
        public DirectPawnRelation(PawnRelationDef def, Pawn otherPawn, int startTicks) { this.def = def; this.otherPawn = otherPawn; this.startTicks = startTicks; }
    }
}
