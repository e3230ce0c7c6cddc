// Stand-in for the host game's ThingStyleDef: a style a building can be built in.
using Verse;

namespace RimWorld
{
    public partial class ThingStyleDef : Def { }
}
