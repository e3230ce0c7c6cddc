// Stand-in for the host game's PawnGenerationRequest: what kind of pawn to generate.
using Verse;

namespace RimWorld
{
    public partial struct PawnGenerationRequest
    {
        public PawnKindDef KindDef { get; set; }
        public PawnGenerationContext Context { get; set; }
        public Faction Faction { get; set; }
        public bool ForceGenerateNewPawn { get; set; }
        public bool AllowDead { get; set; }
        public bool AllowDowned { get; set; }
        public bool CanGeneratePawnRelations { get; set; }
        public bool MustBeCapableOfViolence { get; set; }
        public float ColonistRelationChanceFactor { get; set; }
        public bool ForceAddFreeWarmLayerIfNeeded { get; set; }
        public bool AllowGay { get; set; }
        public bool AllowPregnant { get; set; }
        public bool AllowFood { get; set; }
        public bool AllowAddictions { get; set; }
        public bool Inhabitant { get; set; }
        public bool CertainlyBeenInCryptosleep { get; set; }
        public bool ForceRedressWorldPawnIfFormerColonist { get; set; }
        public bool WorldPawnFactionDoesntMatter { get; set; }
        public float BiocodeWeaponChance { get; set; }
        public float BiocodeApparelChance { get; set; }
        public Gender? FixedGender { get; set; }
        public float? FixedBiologicalAge { get; set; }
        public Pawn ExtraPawnForExtraRelationChance { get; set; }
        public float RelationWithExtraPawnChanceFactor { get; set; }
        public PawnGenerationRequest(PawnKindDef kind, Faction faction = null, PawnGenerationContext context = PawnGenerationContext.NonPlayer, int tile = -1, bool forceGenerateNewPawn = false, bool allowDead = false, bool allowDowned = false, bool canGeneratePawnRelations = true, bool mustBeCapableOfViolence = false, float colonistRelationChanceFactor = 1f, bool forceAddFreeWarmLayerIfNeeded = false, bool allowGay = true, bool allowPregnant = false, bool allowFood = true, bool allowAddictions = true, bool inhabitant = false, bool certainlyBeenInCryptosleep = false, bool forceRedressWorldPawnIfFormerColonist = false, bool worldPawnFactionDoesntMatter = false, float biocodeWeaponChance = 0f, float biocodeApparelChance = 0f, Pawn extraPawnForExtraRelationChance = null, float relationWithExtraPawnChanceFactor = 1f, System.Predicate<Pawn> validatorPreGear = null, System.Predicate<Pawn> validatorPostGear = null, System.Collections.Generic.IEnumerable<TraitDef> forcedTraits = null, System.Collections.Generic.IEnumerable<TraitDef> prohibitedTraits = null)
        {
            // tile, validatorPreGear, validatorPostGear, forcedTraits and prohibitedTraits are
            // accepted but dropped here, while the game's request keeps them for its generator.
            this = default;
            KindDef = kind; Faction = faction; Context = context; ForceGenerateNewPawn = forceGenerateNewPawn; AllowDead = allowDead; AllowDowned = allowDowned;
            CanGeneratePawnRelations = canGeneratePawnRelations; MustBeCapableOfViolence = mustBeCapableOfViolence; ColonistRelationChanceFactor = colonistRelationChanceFactor;
            ForceAddFreeWarmLayerIfNeeded = forceAddFreeWarmLayerIfNeeded; AllowGay = allowGay; AllowPregnant = allowPregnant; AllowFood = allowFood; AllowAddictions = allowAddictions;
            Inhabitant = inhabitant; CertainlyBeenInCryptosleep = certainlyBeenInCryptosleep; ForceRedressWorldPawnIfFormerColonist = forceRedressWorldPawnIfFormerColonist;
            WorldPawnFactionDoesntMatter = worldPawnFactionDoesntMatter; BiocodeWeaponChance = biocodeWeaponChance; BiocodeApparelChance = biocodeApparelChance;
            ExtraPawnForExtraRelationChance = extraPawnForExtraRelationChance; RelationWithExtraPawnChanceFactor = relationWithExtraPawnChanceFactor;
        }
    }

    public enum PawnGenerationContext : byte { All, PlayerStarter, NonPlayer }
}
