// Stand-in for the host game's ExpectationDef: a colony expectation level.
using Verse;

namespace RimWorld
{
    public partial class ExpectationDef : Def { }
}
