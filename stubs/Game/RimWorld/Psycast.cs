// Stand-in for the host game's Psycast: an ability of the psychic kind.
using Verse;

namespace RimWorld
{
    public partial class Psycast : Ability
    {
        public Psycast(Pawn pawn, AbilityDef def) : base(pawn, def) { }
    }
}
