// Stand-in for the host game's pawn groups (PawnGroupMakerUtility, PawnGroupMakerParms, PawnGroupMaker, PawnGenOption).
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class PawnGroupMakerParms
    {
        public PawnGroupKindDef groupKind;
        public float points;
        public Faction faction;
        public Ideo ideo;
        public bool generateFightersOnly;
        public bool dontUseSingleUseRocketLaunchers;
        public RaidStrategyDef raidStrategy;
        public int seed = -1;
        public bool inhabitants;
    }

    public partial class PawnGroupMaker
    {
        public List<PawnGenOption> guards = new List<PawnGenOption>();
        public PawnGroupKindDef kindDef;
        public float commonality = 100f;
        public List<PawnGenOption> options = new List<PawnGenOption>();
    }

    public partial class PawnGenOption
    {
        public PawnKindDef kind;
        public float selectionWeight;
    }

    public static partial class PawnGroupMakerUtility
    {
        public static IEnumerable<Pawn> GeneratePawns(PawnGroupMakerParms parms, bool warnOnZeroResults = true)
        {
            // Takes the first maker of the matching kind, whereas the game picks one at random
            // weighted by commonality.
            PawnGroupMaker maker = parms.faction?.def?.pawnGroupMakers?.FirstOrDefault(m => m.kindDef == parms.groupKind);
            if (maker == null) yield break;
            float points = parms.points;
            // Options are spent in list order, and the first one is taken even if it costs more
            // than the points, unlike the game's weighted random choice.
            foreach (PawnGenOption o in maker.options)
            {
                if (points < o.kind.combatPower && points != parms.points) break;
                points -= o.kind.combatPower;
                yield return PawnGenerator.GeneratePawn(new PawnGenerationRequest(o.kind, parms.faction));
            }
        }
        /// <summary>
        /// The allow flags are ignored and every non-player faction passing the validator is
        /// equally likely, unlike the game.
        /// </summary>
        public static bool TryGetRandomFactionForCombatPawnGroupWeighted(IncidentParms parms, out Faction faction, Predicate<Faction> validator = null, bool allowHidden = false, bool allowDefeated = false, bool allowNonHostileToPlayer = false, bool allowDerelict = false) =>
            Find.FactionManager.AllFactions.Where(f => !f.IsPlayer && (validator == null || validator(f))).TryRandomElement(out faction);
    }

    public static partial class IncidentParmsUtility
    {
        public static PawnGroupMakerParms GetDefaultPawnGroupMakerParms(PawnGroupKindDef groupKind, IncidentParms parms, bool ensureCanGenerateAtLeastOnePawn = false) =>
            new PawnGroupMakerParms { groupKind = groupKind, points = parms.points, faction = parms.faction, raidStrategy = parms.raidStrategy, generateFightersOnly = parms.generateFightersOnly, dontUseSingleUseRocketLaunchers = parms.dontUseSingleUseRocketLaunchers };
    }
}
