// Stand-in for the host game's BodyTypeDef: a pawn's body shape.
using Verse;

namespace RimWorld
{
    public partial class BodyTypeDef : Def { }
}
