// Stand-in for the host game's PawnsFinder: pawns on every map and in the world.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public static partial class PawnsFinder
    {
        public static List<Pawn> AllMapsCaravansAndTravelingTransportPods_Alive_Colonists => All.Where(p => !p.Dead && p.IsColonist).ToList();
        private static IEnumerable<Pawn> All => Find.Maps.SelectMany(m => m.mapPawns.AllPawns).Concat(Find.WorldPawns.AllPawnsAlive).Distinct();
        public static List<Pawn> AllMapsWorldAndTemporary_Alive => All.Where(p => !p.Dead).ToList();
        public static List<Pawn> AllMapsWorldAndTemporary_AliveOrDead => All.ToList();
        public static List<Pawn> AllMaps_Spawned => Find.Maps.SelectMany(m => m.mapPawns.AllPawns).ToList();
        /// <summary>
        /// Slaves are not left out here, so this gives the same list as the colonists list above.
        /// </summary>
        public static List<Pawn> AllMapsCaravansAndTravelingTransportPods_Alive_Colonists_NoSlaves => All.Where(p => !p.Dead && p.IsColonist).ToList();
        public static List<Pawn> AllMaps_PrisonersOfColony => All.Where(p => p.IsPrisonerOfColony).ToList();
    }
}
