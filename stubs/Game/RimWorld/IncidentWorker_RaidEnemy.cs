// Stand-in for the host game's IncidentWorker_RaidEnemy: the enemy raid.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class IncidentWorker_RaidEnemy : IncidentWorker_Raid
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool TryResolveRaidFaction(IncidentParms parms) => parms.faction != null;
        public override void ResolveRaidStrategy(IncidentParms parms, PawnGroupKindDef groupKind) { }
        protected override string GetLetterLabel(IncidentParms parms) => "LetterLabelRaid";
        protected override string GetLetterText(IncidentParms parms, List<Pawn> pawns) => "LetterRaid";
        protected override LetterDef GetLetterDef() => LetterDefOf.ThreatBig;
        protected override string GetRelatedPawnsInfoLetterText(IncidentParms parms) => "";
    }
}
