// Stand-in for the host game's PawnsArrivalModeWorker: places arriving pawns on the map.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public abstract partial class PawnsArrivalModeWorker
    {
        public PawnsArrivalModeDef def;
        public abstract void Arrive(List<Pawn> pawns, IncidentParms parms);
        public abstract bool TryResolveRaidSpawnCenter(IncidentParms parms);
    }
}
