// Stand-in for the host game's GenSight: line of sight (the stand-in map has nothing that blocks sight).
namespace Verse
{
    public static partial class GenSight
    {
        public static bool LineOfSight(IntVec3 start, IntVec3 end, Map map, bool skipFirstCell = false, System.Func<IntVec3, bool> validator = null, int halfXOffset = 0, int halfZOffset = 0) => start.InBounds(map) && end.InBounds(map);
    }
}
