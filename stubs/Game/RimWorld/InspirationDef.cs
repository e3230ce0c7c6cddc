// Stand-in for the host game's InspirationDef: a kind of inspiration.
using Verse;

namespace RimWorld
{
    public partial class InspirationDef : Def { }
}
