// Stand-in for the host game's PawnRelationDef: a kind of relation between two pawns.
using Verse;

namespace RimWorld
{
    public partial class PawnRelationDef : Def
    {
        public string labelFemale;
        public string GetGenderSpecificLabel(Pawn pawn) => label;
    }
}
