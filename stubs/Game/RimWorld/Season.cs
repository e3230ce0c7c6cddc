// Stand-in for the host game's seasons (Season) and the map's local season (GenLocalDate.Season): one per quadrum, spring first.
using Verse;

namespace RimWorld
{
    public enum Season : byte { Undefined, Spring, Summer, Fall, Winter, PermanentSummer, PermanentWinter }

    public static partial class GenLocalDate
    {
        public static Season Season(Map map) => (Season)(1 + Find.TickManager.TicksAbs / GenDate.TicksPerQuadrum % 4);
    }
}
