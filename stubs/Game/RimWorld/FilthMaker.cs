// Stand-in for the host game's FilthMaker: spawns filth of a def on a cell.
using Verse;

namespace RimWorld
{
    public static partial class FilthMaker
    {
        public static bool CanMakeFilth(IntVec3 c, Map map, ThingDef filthDef) => filthDef != null && c.Standable(map);

        public static bool TryMakeFilth(IntVec3 c, Map map, ThingDef filthDef, int count = 1)
        {
            if (!CanMakeFilth(c, map, filthDef)) return false;
            Thing filth = ThingMaker.MakeThing(filthDef);
            filth.stackCount = count;
            GenSpawn.Spawn(filth, c, map);
            return true;
        }
    }
}
