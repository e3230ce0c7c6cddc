// Stand-in for the host game's ManeuverDef: a melee maneuver of a tool.
using Verse;

namespace RimWorld
{
    public partial class ManeuverDef : Def
    {
        public VerbProperties verb;
    }
}
