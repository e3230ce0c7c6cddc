// Stand-in for the host game's CaravanExitMapUtility: whether a pawn may leave the map as a caravan.
using Verse;

namespace RimWorld.Planet
{
    public static partial class CaravanExitMapUtility
    {
        public static bool CanExitMapAndJoinOrCreateCaravanNow(Pawn pawn) => pawn.Spawned && pawn.Faction != null && pawn.Faction.IsPlayer;
    }
}
