// Stand-in for the host game's ideo roles (Precept_Role, Precept_RoleSingle).
using Verse;

namespace RimWorld
{
    public abstract partial class Precept_Role : Precept
    {
        public PreceptDef def;
    }

    public partial class PreceptDef : Def
    {
    }

    public partial class Precept_RoleSingle : Precept_Role
    {
        public Pawn chosenPawn;
        public Pawn ChosenPawnValue => chosenPawn;
    }
}
