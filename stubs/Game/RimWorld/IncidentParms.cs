// Stand-in for the host game's IncidentParms: the parameters an incident runs with.
using Verse.AI;
using System.Linq;
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class IncidentParms : IExposable
    {
        public PawnKindDef pawnKind;
        public int pawnCount;
        public Dictionary<Pawn, int> pawnGroups;
        public Pawn controllerPawn;
        public Ideo pawnIdeo;
        public string questTag;
        public string inSignalEnd;
        public float biocodeApparelChance;
        public float biocodeWeaponsChance;
        public RaidAgeRestrictionDef raidAgeRestriction;
        public IIncidentTarget target;
        public float points = -1f;
        public Faction faction;
        public bool forced;
        public RaidStrategyDef raidStrategy;
        public PawnsArrivalModeDef raidArrivalMode;
        public IntVec3 spawnCenter = IntVec3.Invalid;
        public Rot4 spawnRotation = Rot4.Invalid;
        public PawnGroupKindDef pawnGroupKind;
        public bool raidNeverFleeIndividual;
        public bool canKidnap = true;
        public bool canSteal = true;
        public bool canTimeoutOrFlee = true;
        public bool generateFightersOnly;
        public bool dontUseSingleUseRocketLaunchers;
        public string customLetterLabel;
        public string customLetterText;
        public bool sendLetter = true;
        /// <summary>
        /// Saves and loads nothing here; RimWorld's version scribes the parameters.
        /// </summary>
        public virtual void ExposeData() { }
    }

    public interface IIncidentTarget
    {
        IEnumerable<Pawn> PlayerPawnsForStoryteller { get; }
        StoryState StoryState { get; }
    }
}
