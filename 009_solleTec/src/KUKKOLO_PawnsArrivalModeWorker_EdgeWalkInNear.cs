/*
 * Spawns arriving pawns around a spawn center that the incident parameters already carry. Chunk or
 * stone chunk things lying exactly on that cell are removed first, then each pawn goes to a random
 * walkable cell within 8 cells of it. TryResolveRaidSpawnCenter reports success without choosing a
 * center, so parms.spawnCenter comes from the caller.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace solleTec
{
    public class KUKKOLO_PawnsArrivalModeWorker_EdgeWalkInNear : PawnsArrivalModeWorker
    {
        /// <summary>
        /// This is a linear curve from 1 at zero raiders to 2 at 120 raiders; for example, 60
        /// raiders give 1.5.
        /// </summary>
        private static readonly SimpleCurve BreachRadiusFromNumRaiders = new SimpleCurve
        {
            {
                new CurvePoint(0f, 1f),
                true
            },
            {
                new CurvePoint(120f, 2f),
                true
            }
        };

        public override bool TryResolveRaidSpawnCenter(IncidentParms parms)
        {
            return true;
        }

        public override void Arrive(List<Pawn> pawns, IncidentParms parms)
        {
            var map = (Map)parms.target;
            // The query is copied to a list before anything is destroyed, because Destroy removes
            // things from the AllThings collection being enumerated.
            foreach (Thing thing in (from x in map.listerThings.AllThings
                                    where x != null && x.Position == parms.spawnCenter && x.def != null && x.def.thingCategories != null && x.def.thingCategories.Any(y => y.defName == "Chunks" || y.defName == "StoneChunks")
                                    select x).ToList())
            {
                thing.Destroy(DestroyMode.Vanish);
            }
            for (int i = 0; i < pawns.Count; i++)
            {
                IntVec3 loc = CellFinder.RandomClosewalkCellNear(parms.spawnCenter, map, 8, null);
                GenSpawn.Spawn(pawns[i], loc, map, parms.spawnRotation, WipeMode.Vanish);
            }
        }
    }
}
