// Stand-in for the host game's IncidentWorker_RaidEnemy: the enemy raid.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class IncidentWorker_RaidEnemy : IncidentWorker_Raid
    {
        /// <summary>
        /// Only checks a faction is set; RimWorld picks a hostile one otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool TryResolveRaidFaction(IncidentParms parms) => parms.faction != null;
        /// <summary>A plain raid: combat pawns of the faction, spawned at the map edge.</summary>
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            // Unlike RimWorld, sends no letter and gives the raiders no lord.
            Map map = parms.target as Map;
            if (map == null || !TryResolveRaidFaction(parms)) return false;
            List<Pawn> pawns = PawnGroupMakerUtility.GeneratePawns(IncidentParmsUtility.GetDefaultPawnGroupMakerParms(PawnGroupKindDefOf.Combat, parms)).ToList();
            foreach (Pawn p in pawns) GenSpawn.Spawn(p, new IntVec3(0, 0, map.Center.z), map);
            return pawns.Count > 0;
        }
        public override void ResolveRaidStrategy(IncidentParms parms, PawnGroupKindDef groupKind) { }
        protected override string GetLetterLabel(IncidentParms parms) => "LetterLabelRaid";
        protected override string GetLetterText(IncidentParms parms, List<Pawn> pawns) => "LetterRaid";
        protected override LetterDef GetLetterDef() => LetterDefOf.ThreatBig;
        protected override string GetRelatedPawnsInfoLetterText(IncidentParms parms) => "";
    }
}
