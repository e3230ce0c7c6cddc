// Stand-in for the host game's placing of things (GenPlace): the thing is spawned in the given cell.
using System;

namespace Verse
{
    public static partial class GenPlace
    {
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode, Action<Thing, int> placedAction = null, Predicate<IntVec3> nearPlaceValidator = null, Rot4 rot = default)
        {
            if (!center.InBounds(map)) return false;
            GenSpawn.Spawn(thing, center, map, rot);
            placedAction?.Invoke(thing, thing.stackCount);
            return true;
        }
    }
}
