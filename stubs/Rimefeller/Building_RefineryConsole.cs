// Stand-in for the refinery mod's console (Rimefeller.Building_RefineryConsole): manned while a colonist stands at it.
using System.Linq;
using Verse;

namespace Rimefeller
{
    public class Building_RefineryConsole : Building
    {
        public bool Manned => Map != null && Map.mapPawns.FreeColonists.Any(p => p.Position.AdjacentTo8WayOrInside(Position));
    }
}
