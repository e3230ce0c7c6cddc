// Stand-in for the host game's JoyKindDef: a kind of recreation.
using Verse;

namespace RimWorld
{
    public partial class JoyKindDef : Def { }
}
