// Stand-in for the host game's RaidStrategyWorker_WithRequiredPawnKinds: a raid strategy that needs certain pawn kinds.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public abstract partial class RaidStrategyWorker_WithRequiredPawnKinds : RaidStrategyWorker
    {
        protected abstract bool MatchesRequiredPawnKind(PawnKindDef kind);
        protected abstract int MinRequiredPawnsForPoints(float pointsTotal, Faction faction = null);
    }
}
