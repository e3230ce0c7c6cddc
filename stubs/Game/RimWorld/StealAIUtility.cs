// Stand-in for the host game's raider AI helpers (StealAIUtility, KidnapAIUtility, RCellFinder, GenAI).
using System.Linq;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace RimWorld
{
    public static partial class StealAIUtility
    {
        public static float StartStealingMarketValueThreshold(Lord lord) => 0f;
        /// <summary>
        /// Never finds an item; the game searches for one to steal.
        /// </summary>
        public static bool TryFindBestItemToSteal(IntVec3 root, Map map, float maxDist, out Thing item, Pawn thief, System.Collections.Generic.List<Thing> disallowed = null) { item = null; return false; }
    }

    public static partial class KidnapAIUtility
    {
        public static bool TryFindGoodKidnapVictim(Pawn kidnapper, float maxDist, out Pawn victim, System.Collections.Generic.List<Thing> disallowed = null)
        {
            victim = kidnapper.Map.mapPawns.AllPawns.FirstOrDefault(p => p.Downed && p.Faction != kidnapper.Faction && (disallowed == null || !disallowed.Contains(p)));
            return victim != null;
        }
    }

    public static partial class RCellFinder
    {
        /// <summary>
        /// Always succeeds with the west edge cell in the pawn's row, unchecked; the game searches
        /// for a reachable exit.
        /// </summary>
        public static bool TryFindBestExitSpot(Pawn pawn, out IntVec3 spot, TraverseMode mode = TraverseMode.ByPawn, bool canBash = false)
        {
            spot = new IntVec3(0, 0, pawn.Position.z);
            return true;
        }
        public static bool TryFindRandomPawnEntryCell(out IntVec3 result, Map map, float roadChance, bool allowFogged = false, System.Predicate<IntVec3> extraValidator = null)
        {
            result = new IntVec3(0, 0, map.Size.z / 2);
            return true;
        }
    }

    public static partial class GenAI
    {
        public static IntVec3 RandomRaidDest(IntVec3 raidSpawnLoc, Map map) => map.Center;
        public static bool EnemyIsNear(Pawn p, float radius, bool meleeOnly = false) =>
            p.Spawned && p.Map.mapPawns.AllPawns.Any(o => o != p && o.HostileTo(p) && o.Position.DistanceTo(p.Position) <= radius);
        public static bool InDangerousCombat(this Pawn pawn) => false;
    }
}
