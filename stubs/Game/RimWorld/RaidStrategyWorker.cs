// Stand-in for the host game's RaidStrategyWorker: makes the lord of a raid.
using System.Collections.Generic;
using Verse;
using Verse.AI.Group;

namespace RimWorld
{
    public abstract partial class RaidStrategyWorker
    {
        public virtual bool TryGenerateThreats(IncidentParms parms) => true;
        public RaidStrategyDef def;
        protected abstract LordJob MakeLordJob(IncidentParms parms, Map map, List<Pawn> pawns, int raidSeed);
        public virtual List<Pawn> SpawnThreats(IncidentParms parms) => null;
        /// <summary>
        /// Fixed at 0 here; the game asks the faction def instead.
        /// </summary>
        public virtual float MinimumPoints(Faction faction, PawnGroupKindDef groupKind) => 0f;
        public virtual void MakeLords(IncidentParms parms, List<Pawn> pawns)
        {
            Map map = parms.target as Map;
            LordMaker.MakeNewLord(parms.faction, MakeLordJob(parms, map, pawns, Rand.Int), map, pawns);
        }
    }
}
