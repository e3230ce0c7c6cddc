// Stand-in for the host game's factions (Faction, FactionDef, FactionManager) and the core DefOfs the host itself uses.
using Verse.AI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class FactionDef : Def
    {
        /// <summary>
        /// Always the missing-texture placeholder here; the game loads the def's icon.
        /// </summary>
        public UnityEngine.Texture2D FactionIcon => BaseContent.BadTex;
        public FloatRange allowedArrivalTemperatureRange = new FloatRange(-1000f, 1000f);
        public float earliestRaidDays;
        public bool humanlikeFaction = true;
        public List<PawnGroupMaker> pawnGroupMakers;
        public string pawnsPlural = "people";
        public TechLevel techLevel;
        public bool isPlayer;
    }

    public partial class Faction : ILoadReferenceable
    {
        /// <summary>
        /// Always white here, unlike the game, which takes the faction's color from its def.
        /// </summary>
        public UnityEngine.Color Color => UnityEngine.Color.white;
        public bool defeated;
        public bool temporary;
        /// <summary>
        /// Never hidden here; the game takes this from the def.
        /// </summary>
        public bool Hidden => false;
        public Pawn leader;
        public static Faction OfMechanoids => Find.FactionManager.AllFactionsListForReading.FirstOrDefault(f => f.def?.defName == "Mechanoid");
        public int PlayerGoodwill => GoodwillWith(OfPlayer);
        public FactionRelationKind PlayerRelationKind => RelationKindWith(OfPlayer);
        /// <summary>
        /// Recomputed from goodwill on each call here, so 10 gives Neutral and -80 Hostile; the
        /// game stores the kind and changes it at its own thresholds.
        /// </summary>
        public FactionRelationKind RelationKindWith(Faction other) => GoodwillWith(other) <= -75 ? FactionRelationKind.Hostile : GoodwillWith(other) >= 75 ? FactionRelationKind.Ally : FactionRelationKind.Neutral;
        /// <summary>
        /// Does nothing here, whereas the game picks a new leader.
        /// </summary>
        public void TryGenerateNewLeader() { }
        private static int nextId;
        public FactionDef def;
        public int loadID = nextId++;
        public string Name;
        public bool IsPlayer => def != null && def.isPlayer;
        public FactionIdeosTracker ideos = new FactionIdeosTracker();
        public static Faction OfPlayerSilentFail => Find.FactionManager?.AllFactionsListForReading.FirstOrDefault(f => f.IsPlayer);
        public static Faction OfPlayer => Find.FactionManager.AllFactionsListForReading.First(f => f.IsPlayer);
        private readonly Dictionary<Faction, int> goodwill = new Dictionary<Faction, int>();
        public int GoodwillWith(Faction other) => goodwill.TryGetValue(other, out int g) ? g : 0;
        public bool HostileTo(Faction other) => other != null && other != this && GoodwillWith(other) <= -75;

        /// <summary>Changes the goodwill between the two factions, kept in -100..100 on both sides.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryAffectGoodwillWith(Faction other, int goodwillChange, bool canSendMessage = true, bool canSendHostilityLetter = true, HistoryEventDef reason = null, GlobalTargetInfo? lookTarget = null)
        {
            // Only clamps and stores the sum on both sides; the message, letter, reason and
            // lookTarget arguments are ignored, while the game can also send messages and letters.
            if (other == null || other == this || goodwillChange == 0) return false;
            int value = System.Math.Clamp(GoodwillWith(other) + goodwillChange, -100, 100);
            goodwill[other] = value;
            other.goodwill[this] = value;
            return true;
        }

        public string GetUniqueLoadID() => "Faction_" + loadID;
        public override string ToString() => Name;
    }

    public partial class HistoryEventDef : Def { }

    public partial class FactionManager
    {
        private readonly List<Faction> allFactions = new List<Faction>();
        public List<Faction> AllFactionsListForReading => allFactions;
        public IEnumerable<Faction> AllFactions => allFactions;
        public Faction OfPlayer => allFactions.First(f => f.IsPlayer);
        public void Add(Faction f) => allFactions.Add(f);
    }

    [DefOf]
    public static partial class FactionDefOf
    {
        public static FactionDef PlayerColony;
    }

    [DefOf]
    public static partial class ThingDefOf
    {
        public static ThingDef Apparel_ShieldBelt;
        public static ThingDef Human;
        public static ThingDef Fire;
    }

    [DefOf]
    public static partial class PawnKindDefOf
    {
        public static PawnKindDef WildMan;
        public static PawnKindDef Colonist;
    }

    [DefOf]
    public static partial class StatDefOf
    {
        public static StatDef CarryingCapacity;
        public static StatDef CertaintyLossFactor;
        public static StatDef IncomingDamageFactor;
        public static StatDef MeleeDPS;
        public static StatDef MentalBreakThreshold;
        public static StatDef PainShockThreshold;
        public static StatDef RestFallRateFactor;
        public static StatDef RestRateMultiplier;
        public static StatDef WorkToBuild;
        public static StatDef MaxHitPoints;
        public static StatDef WorkSpeedGlobal;
        public static StatDef MeleeHitChance;
        public static StatDef MeleeDodgeChance;
        public static StatDef ShootingAccuracyPawn;
        public static StatDef AccuracyLong;
        public static StatDef AccuracyMedium;
        public static StatDef AccuracyShort;
        public static StatDef AccuracyTouch;
        public static StatDef AimingDelayFactor;
        public static StatDef ArmorRating_Blunt;
        public static StatDef ArmorRating_Heat;
        public static StatDef ArmorRating_Sharp;
        public static StatDef BandwidthCost;
        public static StatDef Beauty;
        public static StatDef EnergyShieldEnergyMax;
        public static StatDef EnergyShieldRechargeRate;
        public static StatDef Insulation_Cold;
        public static StatDef Insulation_Heat;
        public static StatDef MarketValue;
        public static StatDef Mass;
        public static StatDef MedicalPotency;
        public static StatDef MedicalQualityMax;
        public static StatDef MeleeWeapon_AverageDPS;
        public static StatDef MoveSpeed;
        public static StatDef Nutrition;
        public static StatDef RangedWeapon_Cooldown;
        public static StatDef RangedWeapon_DamageMultiplier;
        public static StatDef SellPriceFactor;
    }
}
