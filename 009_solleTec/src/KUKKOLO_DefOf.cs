/*
 * Holds static references to the defs, traits, jobs, sounds, duties and other game definitions
 * that the mod's code uses by name.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace solleTec
{
    /// <summary>
    /// DefOf binding fills each static field from the def database with the def whose defName
    /// matches the field name, so renaming a field breaks the lookup unless the def is renamed too.
    /// The fields are null until binding has run at startup.
    /// </summary>
    [DefOf]
    public class KUKKOLO_DefOf
    {
        public static HediffDef KUKKOLO_Crack_Of_Unwaveringly_Loyal;

        public static HediffDef KUKKOLO_Relaxant;

        public static TraitDef TorturedArtist;

        public static TraitDef Nimble;

        public static TraitDef FastLearner;

        public static MentalStateDef TargetedInsultingSpree;

        public static PrisonerInteractionModeDef KUKKOLO_EducationMode;

        public static JobDef KUKKOLO_PrisonerEducation;

        public static SoundDef KUKKOLO_Needle;

        public static SoundDef KUKKOLO_Curse;

        public static MentalStateDef KUKKOLO_Resistance;

        public static InteractionDef KUKKOLO_KindWords;

        public static InteractionDef KUKKOLO_Insult;

        public static JoyKindDef KUKKOLO_JoyKind;

        public static ThingDef KUKKOLO_Mote_Bestow;

        public static IncidentDef KUKKOLO_RaidEnemyForRecapture;

        public static RaidStrategyDef KUKKOLO_ImmediateAttackRecapture;

        public static PawnsArrivalModeDef KUKKOLO_EdgeWalkInPlus;

        public static ThingDef GoJuice;

        public static ThingDef Weapon_GrenadeFrag;

        public static ThingDef MeleeWeapon_BreachAxe;

        public static HediffDef KUKKOLO_Grit;

        public static DutyDef KUKKOLO_OperationRecapture;

        public static DutyDef KUKKOLO_Retreat;

        public static DutyDef KUKKOLO_Kidnap;

        public static DutyDef KUKKOLO_Escort;

        public static JobDef KUKKOLO_Deconstruct;

        public static SoundDef PickHit;

        public static JobDef KUKKOLO_Unleash;

        public static JobDef KUKKOLO_ShoulderCarry;

        public static JobDef KUKKOLO_EscapeAndRescue;

        public static QuestScriptDef KUKKOLO_DuressRequest;
    }
}
