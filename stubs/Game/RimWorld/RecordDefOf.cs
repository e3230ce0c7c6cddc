// Stand-in for the host game's def references used by the parts (RecordDefOf, PawnsArrivalModeDefOf, PawnGroupKindDefOf, TrainableDefOf, HistoryEventDefOf, HediffDefOf, IncidentDefOf, XenotypeDefOf, NeedDefOf, MentalStateDefOf, ConceptDefOf, InteractionDefOf, GeneDefOf, DutyDefOf, DesignationDefOf, DamageArmorCategoryDefOf, RaidStrategyDefOf, StuffCategoryDefOf).
using Verse;
using Verse.AI;

namespace RimWorld
{
    [DefOf] public static partial class RecordDefOf { public static RecordDef TimeAsColonistOrColonyAnimal; public static RecordDef ThingsHauled; public static RecordDef ThingsDeconstructed; }
    [DefOf] public static partial class PawnsArrivalModeDefOf { public static PawnsArrivalModeDef EdgeWalkIn; }
    [DefOf] public static partial class PawnGroupKindDefOf { public static PawnGroupKindDef Combat; }
    [DefOf] public static partial class TrainableDefOf { public static TrainableDef Obedience; }
    [DefOf] public static partial class HistoryEventDefOf { public static HistoryEventDef GaveGift; }
    [DefOf] public static partial class HediffDefOf { public static HediffDef GoJuiceHigh; public static HediffDef DrugOverdose; public static HediffDef CatatonicBreakdown; }
    [DefOf] public static partial class IncidentDefOf { public static IncidentDef RaidEnemy; }
    [DefOf] public static partial class XenotypeDefOf { public static XenotypeDef Baseliner; }
    [DefOf] public static partial class NeedDefOf { public static NeedDef Rest; }
    [DefOf] public static partial class MentalStateDefOf { public static MentalStateDef Wander_Sad; }
    [DefOf] public static partial class ConceptDefOf { public static ConceptDef ShieldBelts; public static ConceptDef EquippingWeapons; }
    [DefOf] public static partial class InteractionDefOf { public static InteractionDef Insult; }
    [DefOf] public static partial class GeneDefOf { public static GeneDef Deathless; }
    [DefOf] public static partial class DutyDefOf { public static DutyDef AssaultColony; }
    [DefOf] public static partial class DesignationDefOf { public static DesignationDef Deconstruct; }
    [DefOf] public static partial class DamageArmorCategoryDefOf { public static DamageArmorCategoryDef Sharp; }
    [DefOf] public static partial class RaidStrategyDefOf { public static RaidStrategyDef ImmediateAttack; }
    [DefOf] public static partial class StuffCategoryDefOf { public static StuffCategoryDef Metallic; }
}
