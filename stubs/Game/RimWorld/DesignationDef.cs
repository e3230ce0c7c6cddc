// Stand-in for the host game's DesignationDef: a kind of designation (deconstruct, mine...).
using Verse;

namespace RimWorld
{
    public partial class DesignationDef : Def { }
}
