// Stand-in for the host game's IncidentWorker_Raid: the raid steps its subclasses fill in.
using Verse;
using System.Collections.Generic;

namespace RimWorld
{
    public abstract partial class IncidentWorker_Raid : IncidentWorker
    {
        public void ResolveRaidAgeRestriction(IncidentParms parms) { }
        /// <summary>
        /// Returns points unchanged; RimWorld scales them by the arrival mode's and strategy's
        /// point factors.
        /// </summary>
        public static float AdjustedRaidPoints(float points, PawnsArrivalModeDef raidArrivalMode, RaidStrategyDef raidStrategy, Faction faction, PawnGroupKindDef groupKind, RaidAgeRestrictionDef ageRestriction = null) => points;
        protected virtual void GenerateRaidLoot(IncidentParms parms, float raidLootPoints, List<Pawn> pawns) { }
        protected abstract bool TryResolveRaidFaction(IncidentParms parms);
        public abstract void ResolveRaidStrategy(IncidentParms parms, PawnGroupKindDef groupKind);
        protected abstract string GetLetterLabel(IncidentParms parms);
        protected abstract string GetLetterText(IncidentParms parms, List<Pawn> pawns);
        protected abstract LetterDef GetLetterDef();
        protected abstract string GetRelatedPawnsInfoLetterText(IncidentParms parms);
        protected virtual void ResolveRaidPoints(IncidentParms parms) { }
        public virtual void ResolveRaidArriveMode(IncidentParms parms) { }
    }
}
