/*
 * Hooks RimWorld through Harmony patches that turn social interactions, selected job drivers,
 * accepted arrests, removed relations, tending, rescues and damage into social events recorded
 * through RimRelationsUtility. It also feeds bond-based bonuses back into skill learning and stat
 * values. A static startup constructor applies every attribute-marked patch and then the optional
 * ones on the same Harmony instance. Most observing patches are postfixes; the relation-removal
 * patch is a prefix, so it runs before the relation is removed. SocialMemoryEntry is a savable
 * record, SocialClimateReport turns bond counts into a translated label, and four ThoughtWorker
 * subclasses read bond profiles from the shared component to pick mood stages.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace RimRelations
{
    /// <summary>
    /// RimWorld runs the static constructor of a class with this attribute once during startup, so
    /// the patches below are in place before play begins.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class RimRelationsStartup
    {
        static RimRelationsStartup()
        {
            Harmony harmony = new Harmony("example.rimrelations");
            // PatchAll applies every HarmonyPatch class in this assembly; a class whose Prepare
            // returns false is skipped instead of failing the whole load.
            harmony.PatchAll();
            // Optional patches go on after the mandatory ones and share this Harmony instance.
            RimRelationsOptionalCompat.PatchOptional(harmony);
            Log.Message("[RimRelations] Loaded social bond core.");
        }
    }

    [HarmonyPatch(typeof(SkillRecord), "Learn")]
    public static class SkillRecord_Learn_RimRelationsPatch
    {
        /// <summary>
        /// Scales xp by reference before Learn uses it. The guard leaves zero and negative xp
        /// (skill loss) untouched, so the bonus only ever enlarges gains. Example: a mentor bonus
        /// of 0.25 turns 100 xp into 125; a bonus of 0 or less changes nothing.
        /// </summary>
        public static void Prefix(SkillRecord __instance, ref float xp, bool direct)
        {
            if (__instance == null || __instance.Pawn == null || xp <= 0f)
            {
                return;
            }

            // The bonus is looked up per pawn and per skill def, so one pawn can get different
            // multipliers for different skills.
            float mentorBonus = RimRelationsUtility.MentorBonusFor(__instance.Pawn, __instance.def);
            if (mentorBonus > 0f)
            {
                xp *= 1f + mentorBonus;
            }
        }
    }

    /// <summary>
    /// Holds counts and averages for a set of bonds. Only SupportiveBonds and TenseBonds affect
    /// Label; the other fields are plain data.
    /// </summary>
    public class SocialClimateReport
    {
        public int ProfileCount;
        public int SupportiveBonds;
        public int TenseBonds;
        public float AverageTrust;
        public float AverageRivalry;

        public string Label
        {
            get
            {
                // Checks run in this order, and the first match wins. Examples: 3 supportive and 1
                // tense gives the support circle; 2 and 2 goes to strain because the second test
                // uses >=; 1 and 0 gives one close ally; 0 and 1 gives one strained bond; 1 and 1,
                // or 0 and 0, falls through to mixed.
                if (SupportiveBonds >= 2 && SupportiveBonds > TenseBonds)
                {
                    return "RR_ClimateSupportCircle".Translate();
                }

                if (TenseBonds >= 2 && TenseBonds >= SupportiveBonds)
                {
                    return "RR_ClimateFactionalStrain".Translate();
                }

                if (SupportiveBonds == 1 && TenseBonds == 0)
                {
                    return "RR_ClimateOneCloseAlly".Translate();
                }

                if (TenseBonds == 1 && SupportiveBonds == 0)
                {
                    return "RR_ClimateOneStrainedBond".Translate();
                }

                return "RR_ClimateMixed".Translate();
            }
        }
    }

    [HarmonyPatch(typeof(InteractionWorker), "Interacted")]
    public static class InteractionWorker_Interacted_RimRelationsPatch
    {
        /// <summary>
        /// Matches the runtime worker class name by substring, in a fixed order, and records at
        /// most one branch, so a name holding two keywords takes the earlier one. The interaction
        /// def name is tested only when no worker name matched. The social-circle step at the end
        /// runs in every case that passes the guard.
        /// </summary>
        public static void Postfix(InteractionWorker __instance, Pawn initiator, Pawn recipient)
        {
            if (__instance == null || initiator == null || recipient == null || initiator == recipient)
            {
                return;
            }

            // GetType gives the runtime class, so subclasses of a vanilla worker match only if
            // their own name contains the keyword.
            string workerName = __instance.GetType().Name;
            string interactionDefName = InteractionDefName(__instance);
            if (workerName.Contains("Insult"))
            {
                // Every branch passes a reason label, six signed numbers and a final integer
                // straight to RecordDirectedSocialEvent; the numbers differ per interaction and
                // are not changed here.
                RimRelationsUtility.RecordDirectedSocialEvent(initiator, recipient, "insulted me", -1.6f, -1.1f, 0.0f, 1.8f, -0.5f, 0.8f, 45000);
            }
            else if (workerName.Contains("Slight"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(initiator, recipient, "slighted me", -0.9f, -0.7f, 0.0f, 0.9f, -0.3f, 0.4f, 45000);
            }
            else if (workerName.Contains("Chitchat"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(initiator, recipient, "chatted with me", 0.4f, 0.4f, 0.0f, -0.2f, 0.1f, -0.1f, 30000);
            }
            else if (workerName.Contains("DeepTalk"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(initiator, recipient, "had a deep talk with me", 1.0f, 0.9f, 0.2f, -0.4f, 0.4f, -0.2f, 45000);
            }
            else if (workerName.Contains("RomanceAttempt"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(initiator, recipient, "romanced me", 0.7f, 0.5f, 0.0f, -0.2f, 0.8f, 0.0f, 60000);
                // Called once with each pawn as the first argument, so the affair check is made
                // from both sides of the romance attempt.
                RimRelationsUtility.RecordAffairIfAny(initiator, recipient);
                RimRelationsUtility.RecordAffairIfAny(recipient, initiator);
            }
            else if (workerName.Contains("Rebuff"))
            {
                // The pawn order is swapped here: the recipient is passed first and the initiator
                // second, unlike every other branch of this method.
                RimRelationsUtility.RecordDirectedSocialEvent(recipient, initiator, "rejected me", -1.1f, -0.8f, 0.0f, 1.0f, -0.6f, 0.3f, 60000);
            }
            else if (workerName.Contains("Breakup") || workerName.Contains("Divorce"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(initiator, recipient, "broke up with me", -2.2f, -2.0f, -0.5f, 2.4f, -1.0f, 1.0f, 120000);
            }
            else if (interactionDefName.Contains("RotR_Argument"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(initiator, recipient, "small argument", -1.1f, -0.7f, -0.1f, 1.1f, -0.3f, 0.5f, 60000);
            }
            else if (interactionDefName.Contains("RotR_Quarrel"))
            {
                // Shares the label of the branch above but passes larger numbers and a larger
                // final integer.
                RimRelationsUtility.RecordDirectedSocialEvent(initiator, recipient, "small argument", -1.8f, -1.2f, -0.3f, 1.9f, -0.6f, 0.8f, 90000);
            }

            // Can add a second event for the same pair on top of the one recorded above.
            TryRecordSocialCircleTalk(initiator, recipient, workerName);
        }

        /// <summary>
        /// Adds an extra event only when every gate passes. Both pawns must be at a voluntary
        /// gathering, be in the same social circle (3 is passed through), share a map and stand
        /// within 8 cells. The worker name must then contain Chitchat, DeepTalk or KindWords, and a
        /// 22% roll must succeed. Each label therefore comes up about 11% of the time (0.22 × 0.5)
        /// for a qualifying interaction.
        /// </summary>
        private static void TryRecordSocialCircleTalk(Pawn initiator, Pawn recipient, string workerName)
        {
            if (!RimRelationsUtility.IsVoluntaryGatheringPawn(initiator)
                || !RimRelationsUtility.IsVoluntaryGatheringPawn(recipient)
                || !RimRelationsUtility.InSameSocialCircle(initiator, recipient, 3)
                || initiator.Map != recipient.Map
                || initiator.Position.DistanceTo(recipient.Position) > 8f)
            {
                return;
            }

            // KindWords is accepted here although the main dispatch has no KindWords branch, so a
            // kind-words interaction can only produce an event through this path.
            if (!workerName.Contains("Chitchat") && !workerName.Contains("DeepTalk") && !workerName.Contains("KindWords"))
            {
                return;
            }

            if (!Rand.Chance(0.22f))
            {
                return;
            }

            // Coin flip between two labels; both pass the same numbers.
            string label = Rand.Value < 0.5f ? "circle talk" : "inside joke";
            RimRelationsUtility.RecordDirectedSocialEvent(initiator, recipient, label, 0.7f, 0.6f, 0.1f, -0.2f, 0.35f, -0.15f, 90000);
        }

        /// <summary>
        /// Reads the interaction def by reflection: first as a field named interaction on the
        /// runtime type or on InteractionWorker, then as a property of that name. Returns its
        /// defName, or an empty string when nothing is found, so the Contains checks in the caller
        /// never receive null.
        /// </summary>
        private static string InteractionDefName(InteractionWorker worker)
        {
            if (worker == null)
            {
                return string.Empty;
            }

            FieldInfo interactionField = AccessTools.Field(worker.GetType(), "interaction")
                ?? AccessTools.Field(typeof(InteractionWorker), "interaction");
            InteractionDef interactionDef = interactionField == null ? null : interactionField.GetValue(worker) as InteractionDef;
            if (interactionDef == null)
            {
                PropertyInfo interactionProperty = AccessTools.Property(worker.GetType(), "interaction")
                    ?? AccessTools.Property(typeof(InteractionWorker), "interaction");
                interactionDef = interactionProperty == null ? null : interactionProperty.GetValue(worker, null) as InteractionDef;
            }

            return interactionDef == null ? string.Empty : interactionDef.defName;
        }
    }

    [HarmonyPatch(typeof(JobGiver_WanderInGatheringArea), "GetExactWanderDest")]
    public static class JobGiver_WanderInGatheringArea_GetExactWanderDest_RimRelationsPatch
    {
        /// <summary>
        /// Replaces the vanilla wander destination on 65% of calls, and only when a social-circle
        /// cell is found; otherwise the original __result stays as computed.
        /// </summary>
        public static void Postfix(Pawn pawn, ref IntVec3 __result)
        {
            if (!Rand.Chance(0.65f))
            {
                return;
            }

            IntVec3 spotNearSocialAnchor;
            if (RimRelationsUtility.TryFindSocialCircleGatheringCell(pawn, out spotNearSocialAnchor))
            {
                __result = spotNearSocialAnchor;
            }
        }
    }

    [HarmonyPatch]
    public static class JobDriver_MakeNewToils_RimRelationsPatch
    {
        /// <summary>
        /// Full type names resolved at patch time; a name that does not resolve to a loaded type is
        /// skipped in TargetMethods.
        /// </summary>
        private static readonly string[] PatchedJobDrivers = new string[]
        {
            "RimWorld.JobDriver_Feed",
            "RimWorld.JobDriver_FoodFeedPatient",
            "RimWorld.JobDriver_CarryDownedPawn",
            "RimWorld.JobDriver_TakeToBed",
            "RimWorld.JobDriver_MarryAdjacentPawn",
            "RimWorld.JobDriver_ChatWithPrisoner",
            "RimWorld.JobDriver_ConvertPrisoner",
            "RimWorld.JobDriver_EnslaveOrReduceWillPrisoner",
            "RimWorld.JobDriver_Execute",
            "RimWorld.JobDriver_ExecuteGuiltyColonist",
            "RimWorld.JobDriver_ExecuteSlave",
            "Verse.AI.JobDriver_ReleasePrisoner",
            "Verse.AI.JobDriver_EmancipateSlave",
            "RimWorld.JobDriver_BabyPlay",
            "RimWorld.JobDriver_FeedBaby",
            "RimWorld.JobDriver_BottleFeedBaby",
            "RimWorld.JobDriver_Breastfeed",
            "RimWorld.JobDriver_BringBabyToSafety",
            "RomanceOnTheRim.JobDriver_InitiateKiss",
            "RomanceOnTheRim.JobDriver_PillowTalk",
            "RomanceOnTheRim.JobDriver_PlayInstrumentForLover",
            "RomanceOnTheRim.JobDriver_SkygazeTogether",
            "RomanceOnTheRim.JobDriver_ShareReading",
            "RomanceOnTheRim.JobDriver_ReadTogether",
            "RomanceOnTheRim.JobDriver_SnowballFight",
            "RomanceOnTheRim.JobDriver_StrollTogether",
            "RomanceOnTheRim.JobDriver_SwimTogether"
        };

        /// <summary>
        /// Yields MakeNewToils for each listed type that resolves and declares it; Harmony attaches
        /// the Postfix below to every method yielded.
        /// </summary>
        public static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (string typeName in PatchedJobDrivers)
            {
                Type type = AccessTools.TypeByName(typeName);
                if (type == null)
                {
                    continue;
                }

                MethodInfo makeToils = AccessTools.Method(type, "MakeNewToils");
                if (makeToils != null)
                {
                    yield return makeToils;
                }
            }
        }

        /// <summary>
        /// Runs when MakeNewToils returns, before the returned toils execute. Branches test the
        /// runtime driver name in order and return after the first match. JobDriver_Feed is matched
        /// by exact name, so baby-feeding drivers do not fall into it. BringBabyToSafety is tested
        /// before the baby-feeding names, and Execute comes last, so it catches every remaining
        /// execute driver.
        /// </summary>
        public static void Postfix(JobDriver __instance)
        {
            if (__instance == null)
            {
                return;
            }

            Pawn actor = __instance.pawn;
            Pawn target = TargetPawn(__instance);
            if (actor == null || target == null || actor == target)
            {
                return;
            }

            string driverName = __instance.GetType().Name;
            // Empty when the job or its def is null; the Capture and Arrest exclusions then do not
            // apply, and the enslave check below cannot match.
            string jobDef = __instance.job == null || __instance.job.def == null ? string.Empty : __instance.job.def.defName;

            if (driverName.Contains("FoodFeed") || driverName == "JobDriver_Feed")
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "fed me", 0.5f, 0.4f, 0.0f, -0.1f, 0.1f, 0.0f, 45000);
                return;
            }

            // CarryDowned matches regardless of job def; TakeToBed counts only when the job def is
            // neither Capture nor Arrest.
            if (driverName.Contains("CarryDowned") || (driverName.Contains("TakeToBed") && jobDef != "Capture" && jobDef != "Arrest"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "carried me to safety", 1.2f, 0.8f, 0.2f, -0.3f, 0.2f, 0.0f, 45000);
                return;
            }

            if (driverName.Contains("BringBabyToSafety"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "carried baby to safety", 1.4f, 0.8f, 0.2f, -0.4f, 0.3f, 0.0f, 45000);
                return;
            }

            // BottleFeedBaby already contains FeedBaby, so the second test never decides the
            // outcome; Breastfeed is the only extra name it adds.
            if (driverName.Contains("FeedBaby") || driverName.Contains("BottleFeedBaby") || driverName.Contains("Breastfeed"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "fed baby", 0.8f, 0.5f, 0.0f, -0.2f, 0.2f, 0.0f, 45000);
                return;
            }

            if (driverName.Contains("BabyPlay"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "played with baby", 0.6f, 0.4f, 0.1f, -0.2f, 0.2f, 0.0f, 45000);
                return;
            }

            if (driverName.Contains("InitiateKiss"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "shared intimacy", 1.2f, 0.9f, 0.0f, -0.4f, 1.1f, -0.2f, 60000);
                return;
            }

            if (driverName.Contains("PillowTalk"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "had a deep talk with me", 1.0f, 0.8f, 0.1f, -0.4f, 0.5f, -0.2f, 60000);
                return;
            }

            if (driverName.Contains("PlayInstrumentForLover"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "admired them", 0.8f, 0.4f, 0.4f, -0.2f, 0.8f, -0.1f, 60000);
                return;
            }

            if (driverName.Contains("SkygazeTogether")
                || driverName.Contains("StrollTogether")
                || driverName.Contains("SwimTogether"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "shared a good talk", 0.9f, 0.7f, 0.1f, -0.3f, 0.4f, -0.2f, 60000);
                return;
            }

            if (driverName.Contains("ShareReading") || driverName.Contains("ReadTogether"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "shared a good talk", 0.8f, 0.6f, 0.2f, -0.2f, 0.3f, -0.1f, 60000);
                return;
            }

            if (driverName.Contains("SnowballFight"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "friendly contest", 0.8f, 0.4f, 0.5f, -0.1f, 0.2f, 0.3f, 60000);
                return;
            }

            if (driverName.Contains("MarryAdjacentPawn"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "became my lover", 2.0f, 1.4f, 0.2f, -0.8f, 2.2f, -0.3f, 120000);
                return;
            }

            if (driverName.Contains("ChatWithPrisoner"))
            {
                // The prisoner's interaction mode is read by reflection; any def name containing
                // Recruit selects the recruit event, and anything else, including an empty string,
                // counts as a chat.
                if (PrisonerInteractionMode(target).Contains("Recruit"))
                {
                    RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "recruited me", 0.9f, 0.7f, 0.3f, -0.2f, 0.2f, -0.1f, 90000);
                }
                else
                {
                    RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "chatted with me", 0.4f, 0.4f, 0.0f, -0.2f, 0.1f, -0.1f, 45000);
                }

                return;
            }

            if (driverName.Contains("ConvertPrisoner"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "tried to convert me", -0.4f, -0.3f, 0.0f, 0.4f, -0.1f, 0.1f, 60000);
                return;
            }

            // Only jobs whose def name contains Enslave record here; the same driver running a job
            // without Enslave in its def name fails every later test and records nothing.
            if (driverName.Contains("EnslaveOrReduceWill") && jobDef.Contains("Enslave"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "enslaved me", -2.5f, -2.4f, -0.8f, 2.8f, -1.2f, 1.0f, 120000);
                return;
            }

            if (driverName.Contains("ReleasePrisoner") || driverName.Contains("EmancipateSlave"))
            {
                RimRelationsUtility.RecordDirectedSocialEvent(actor, target, "released me", 1.6f, 1.2f, 0.4f, -0.8f, 0.4f, -0.2f, 120000);
                return;
            }

            // Execute, ExecuteGuiltyColonist and ExecuteSlave all reach this branch and go to
            // RecordExecutionEvent instead of a directed event.
            if (driverName.Contains("Execute"))
            {
                RimRelationsUtility.RecordExecutionEvent(actor, target);
                return;
            }
        }

        /// <summary>
        /// Returns the first pawn among targetA, targetB and targetC; a target holding a non-pawn
        /// thing or nothing is skipped. Returns null when the driver or job is null, which makes
        /// the caller record nothing.
        /// </summary>
        private static Pawn TargetPawn(JobDriver driver)
        {
            if (driver == null || driver.job == null)
            {
                return null;
            }

            Pawn targetA = driver.job.targetA.Thing as Pawn;
            if (targetA != null)
            {
                return targetA;
            }

            Pawn targetB = driver.job.targetB.Thing as Pawn;
            if (targetB != null)
            {
                return targetB;
            }

            return driver.job.targetC.Thing as Pawn;
        }

        /// <summary>
        /// Reads the guest tracker's interactionMode field by reflection and returns its defName,
        /// or an empty string when the pawn has no guest tracker, the field is absent or it holds
        /// no Def.
        /// </summary>
        private static string PrisonerInteractionMode(Pawn pawn)
        {
            if (pawn == null || pawn.guest == null)
            {
                return string.Empty;
            }

            FieldInfo interactionModeField = AccessTools.Field(pawn.guest.GetType(), "interactionMode");
            Def interactionMode = interactionModeField == null ? null : interactionModeField.GetValue(pawn.guest) as Def;
            return interactionMode == null ? string.Empty : interactionMode.defName;
        }
    }

    [HarmonyPatch]
    public static class CaptureUtility_CheckAcceptArrest_RimRelationsPatch
    {
        /// <summary>
        /// Returning false makes Harmony skip this class, so the patch is only applied when
        /// CheckAcceptArrest exists.
        /// </summary>
        public static bool Prepare()
        {
            return AccessTools.Method(typeof(CaptureUtility), "CheckAcceptArrest") != null;
        }

        public static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(CaptureUtility), "CheckAcceptArrest");
        }

        /// <summary>
        /// Reads arguments by position through __args, so it does not depend on parameter names; it
        /// expects the arrester first and the arrestee second. Only accepted arrests (a true
        /// result) are recorded.
        /// </summary>
        public static void Postfix(bool __result, object[] __args)
        {
            if (!__result || __args == null || __args.Length < 2)
            {
                return;
            }

            Pawn arrester = __args[0] as Pawn;
            Pawn arrestee = __args[1] as Pawn;
            if (arrester == null || arrestee == null || arrester == arrestee)
            {
                return;
            }

            RimRelationsUtility.RecordDirectedSocialEvent(arrester, arrestee, "arrested me", -1.2f, -0.9f, -0.2f, 1.2f, -0.4f, 0.5f, 120000);
        }
    }

    [HarmonyPatch]
    public static class PawnRelationsTracker_RemoveDirectRelation_RimRelationsPatch
    {
        /// <summary>
        /// Null when the private field is not found; the prefix then finds no owner and records
        /// nothing.
        /// </summary>
        private static readonly FieldInfo PawnField = AccessTools.Field(typeof(Pawn_RelationsTracker), "pawn");
        /// <summary>
        /// Selects the overload taking a relation def and a pawn, both in Prepare and in
        /// TargetMethod.
        /// </summary>
        private static readonly Type[] RemoveDirectRelationParameters = new Type[] { typeof(PawnRelationDef), typeof(Pawn) };

        public static bool Prepare()
        {
            return AccessTools.Method(typeof(Pawn_RelationsTracker), "RemoveDirectRelation", RemoveDirectRelationParameters) != null;
        }

        public static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(Pawn_RelationsTracker), "RemoveDirectRelation", RemoveDirectRelationParameters);
        }

        /// <summary>
        /// Runs before RemoveDirectRelation. The owner is the pawn held by the tracker, the other
        /// pawn and the relation def come from the arguments, and the def name is passed on.
        /// </summary>
        public static void Prefix(Pawn_RelationsTracker __instance, object[] __args)
        {
            if (__instance == null || __args == null || __args.Length < 2)
            {
                return;
            }

            PawnRelationDef relationDef = __args[0] as PawnRelationDef;
            Pawn other = __args[1] as Pawn;
            Pawn owner = PawnField == null ? null : PawnField.GetValue(__instance) as Pawn;
            if (relationDef == null || other == null || owner == null)
            {
                return;
            }

            RimRelationsUtility.RecordRelationEndedEvent(owner, other, relationDef.defName);
        }
    }

    [HarmonyPatch(typeof(TendUtility), "DoTend")]
    public static class TendUtility_DoTend_RimRelationsPatch
    {
        /// <summary>
        /// Runs after every DoTend call; self-tending is ignored, and 5 is passed as the amount.
        /// </summary>
        public static void Postfix(Pawn doctor, Pawn patient)
        {
            if (doctor == null || patient == null || doctor == patient)
            {
                return;
            }

            RimRelationsUtility.RecordHelpfulEvent(doctor, patient, "treated me", 5f);
        }
    }

    [HarmonyPatch]
    public static class PawnCarryTracker_TryDropCarriedThing_RimRelationsPatch
    {
        private static readonly FieldInfo PawnField = AccessTools.Field(typeof(Pawn_CarryTracker), "pawn");

        /// <summary>
        /// Patches every public instance overload named TryDropCarriedThing with the same postfix.
        /// </summary>
        public static IEnumerable<MethodBase> TargetMethods()
        {
            MethodInfo[] methods = typeof(Pawn_CarryTracker).GetMethods(BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];
                if (method.Name == "TryDropCarriedThing")
                {
                    yield return method;
                }
            }
        }

        /// <summary>
        /// Records a rescue only for a successful drop whose result is a pawn other than the
        /// carrier, and only when the carrier's current job def name contains Rescue, TakeDowned or
        /// DeliverToBed. Example: dropping a downed colonist during a Rescue job records with
        /// amount 10; dropping the same pawn during a hauling job records nothing.
        /// </summary>
        public static void Postfix(Pawn_CarryTracker __instance, bool __result, Thing resultingThing)
        {
            if (!__result || resultingThing == null)
            {
                return;
            }

            Pawn carrier = PawnField == null ? null : PawnField.GetValue(__instance) as Pawn;
            Pawn rescuedPawn = resultingThing as Pawn;
            if (carrier == null || rescuedPawn == null || carrier == rescuedPawn || carrier.CurJobDef == null)
            {
                return;
            }

            string jobDef = carrier.CurJobDef.defName;
            if (!jobDef.Contains("Rescue") && !jobDef.Contains("TakeDowned") && !jobDef.Contains("DeliverToBed"))
            {
                return;
            }

            RimRelationsUtility.RecordHelpfulEvent(carrier, rescuedPawn, "rescued me", 10f);
        }
    }

    [HarmonyPatch(typeof(Thing), "TakeDamage")]
    public static class Thing_TakeDamage_RimRelationsPatch
    {
        /// <summary>
        /// Private launcher field of Projectile, used to trace a shot back to the pawn that fired
        /// it.
        /// </summary>
        private static readonly FieldInfo ProjectileLauncherField = AccessTools.Field(typeof(Projectile), "launcher");

        /// <summary>
        /// The attacker is the instigating pawn, or a projectile's launcher. Hits that are
        /// deflected with nothing dealt, and not by metal armor, are ignored. Between
        /// player-relation pawns the reason is fought me during a social mental state, otherwise
        /// hurt me when the injury is at least 8, else hit me. A hit can also charge the attacker
        /// against the victim animal's bonded owner.
        /// </summary>
        public static void Postfix(Thing __instance, DamageInfo dinfo, DamageWorker.DamageResult __result)
        {
            Pawn victim = __instance as Pawn;
            Pawn attacker = ResolveAttackerPawn(dinfo.Instigator);
            if (victim == null || attacker == null || victim == attacker)
            {
                return;
            }

            float healthDamage = __result == null ? 0f : __result.totalDamageDealt;
            // Takes the larger of damage dealt and the raw amount, so an armor-blocked hit still
            // counts. Example: amount 10 with 6 dealt gives 10 and hurt me; amount 5 with 0 dealt
            // gives 5 and hit me.
            float injury = Mathf.Max(healthDamage, Mathf.Abs(dinfo.Amount));
            if (DamageWasAbsorbedByShield(__result))
            {
                return;
            }

            if (RimRelationsUtility.IsPlayerRelationPawn(victim) && RimRelationsUtility.IsPlayerRelationPawn(attacker))
            {
                string reason = IsSocialFight(attacker, victim) ? "fought me" : injury >= 8f ? "hurt me" : "hit me";
                // Floored at 1, so a tiny hit of 0.3 still records with amount 1.
                RimRelationsUtility.RecordHarmfulEvent(attacker, victim, reason, Mathf.Max(1f, injury));
            }

            // The bonded-owner grievance needs real health damage; blocked hits stop here even
            // after the event above was recorded.
            if (healthDamage <= 0f)
            {
                return;
            }

            Pawn bondedOwner = BondedOwnerOf(victim);
            if (bondedOwner != null
                && RimRelationsUtility.IsPlayerRelationPawn(bondedOwner)
                && RimRelationsUtility.IsPlayerRelationPawn(attacker)
                && bondedOwner != attacker)
            {
                // Adds 6 to the damage dealt; a 4-point wound to a bonded animal records 10
                // against its owner.
                RimRelationsUtility.RecordHarmfulEvent(attacker, bondedOwner, "hurt my animal", healthDamage + 6f);
            }
        }

        private static Pawn ResolveAttackerPawn(Thing instigator)
        {
            if (instigator is Pawn pawn)
            {
                return pawn;
            }

            if (instigator is Projectile && ProjectileLauncherField != null)
            {
                return ProjectileLauncherField.GetValue(instigator) as Pawn;
            }

            return null;
        }

        private static bool DamageWasAbsorbedByShield(DamageWorker.DamageResult result)
        {
            // True only when nothing was dealt and the hit was deflected by something other than
            // metal armor; a null result counts as not absorbed.
            return result != null && result.totalDamageDealt <= 0f && result.deflected && !result.deflectedByMetalArmor;
        }

        /// <summary>
        /// True when either pawn's current mental state def name contains Social; pawns with no
        /// mental state contribute an empty string.
        /// </summary>
        private static bool IsSocialFight(Pawn first, Pawn second)
        {
            string firstDef = first.MentalStateDef == null ? string.Empty : first.MentalStateDef.defName;
            string secondDef = second.MentalStateDef == null ? string.Empty : second.MentalStateDef.defName;
            return firstDef.Contains("Social") || secondDef.Contains("Social");
        }

        /// <summary>
        /// Returns the first pawn with a direct Bond relation to the animal, or null for
        /// non-animals or pawns without a relations tracker.
        /// </summary>
        private static Pawn BondedOwnerOf(Pawn animal)
        {
            if (animal == null
                || animal.relations == null
                || animal.RaceProps == null
                || !animal.RaceProps.Animal)
            {
                return null;
            }

            Pawn firstBond = animal.relations.GetFirstDirectRelationPawn(PawnRelationDefOf.Bond, pawn => pawn != null);
            return firstBond;
        }
    }

    /// <summary>
    /// Savable record of one social event: label, game tick, weight and the thing ID numbers of the
    /// two pawns, where -1 means no pawn. The empty constructor lets Scribe create instances when
    /// loading.
    /// </summary>
    public class SocialMemoryEntry : IExposable
    {
        public string Label;
        public int Tick;
        public float Weight;
        public int ActorPawnId = -1;
        public int TargetPawnId = -1;

        public SocialMemoryEntry()
        {
        }

        public SocialMemoryEntry(string label, float weight)
        {
            Label = label;
            Weight = weight;
            // Falls back to tick 0 when no TickManager exists yet.
            Tick = Find.TickManager == null ? 0 : Find.TickManager.TicksGame;
        }

        public SocialMemoryEntry(string label, float weight, Pawn actor, Pawn target)
            : this(label, weight)
        {
            ActorPawnId = actor == null ? -1 : actor.thingIDNumber;
            TargetPawnId = target == null ? -1 : target.thingIDNumber;
        }

        /// <summary>
        /// The defaults match the field initializers, so entries saved without pawn IDs load with
        /// -1.
        /// </summary>
        public void ExposeData()
        {
            Scribe_Values.Look(ref Label, "label");
            Scribe_Values.Look(ref Tick, "tick", 0);
            Scribe_Values.Look(ref Weight, "weight", 0f);
            Scribe_Values.Look(ref ActorPawnId, "actorPawnId", -1);
            Scribe_Values.Look(ref TargetPawnId, "targetPawnId", -1);
        }
    }

    [HarmonyPatch(typeof(StatExtension), "GetStatValue")]
    public static class StatExtension_GetStatValue_RimRelationsPatch
    {
        /// <summary>
        /// Adjusts pawn stats after vanilla computes them. Global work speed is multiplied by 1
        /// plus the bonus, and melee hit, melee dodge and shooting accuracy get the combat bonus
        /// added. Example: a 0.1 support bonus turns work speed 1.0 into 1.1, while a 0.05 combat
        /// bonus turns 0.90 accuracy into 0.95. Non-pawn things and bonuses of 0 or less are left
        /// unchanged.
        /// </summary>
        public static void Postfix(Thing thing, StatDef stat, ref float __result)
        {
            Pawn pawn = thing as Pawn;
            if (pawn == null)
            {
                return;
            }

            if (stat == StatDefOf.WorkSpeedGlobal)
            {
                float bonus = RimRelationsUtility.SupportWorkBonusFor(pawn);
                if (bonus > 0f)
                {
                    __result *= 1f + bonus;
                }
            }
            else if (stat == StatDefOf.MeleeHitChance
                || stat == StatDefOf.MeleeDodgeChance
                || stat == StatDefOf.ShootingAccuracyPawn)
            {
                float bonus = RimRelationsUtility.CombatSupportBonusFor(pawn);
                if (bonus > 0f)
                {
                    __result += bonus;
                }
            }
        }
    }

    public class ThoughtWorker_ColonyBondClimate : ThoughtWorker
    {
        /// <summary>
        /// Averages support (trust plus 0.35 × professional respect) and resentment (rivalry) over
        /// all of the pawn's profiles. A gap of 12 or more picks a stage: stage 0 when resentment
        /// leads, stage 1 when support leads. Example: trust 20, respect 10 and rivalry 5 on every
        /// profile give support 23.5 against 5, a gap of 18.5, so stage 1.
        /// </summary>
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            RimRelationsComponent component = RimRelationsUtility.Component;
            if (!RimRelationsSettingsUtility.Settings.EnableMoodEffects || component == null || p == null || !RimRelationsUtility.IsPlayerRelationPawn(p))
            {
                return ThoughtState.Inactive;
            }

            List<BondProfile> profiles = component.ProfilesFor(p).ToList();
            if (profiles.Count == 0)
            {
                return ThoughtState.Inactive;
            }

            float averageSupport = profiles.Sum(profile => profile.Trust + profile.ProfessionalRespect * 0.35f) / profiles.Count;
            float averageResentment = profiles.Sum(profile => profile.Rivalry) / profiles.Count;
            if (averageResentment - averageSupport >= 12f)
            {
                return ThoughtState.ActiveAtStage(0);
            }

            if (averageSupport - averageResentment >= 12f)
            {
                return ThoughtState.ActiveAtStage(1);
            }

            return ThoughtState.Inactive;
        }
    }

    public class ThoughtWorker_FriendlyCompetition : ThoughtWorker
    {
        /// <summary>
        /// Active when any partner from the pawn's active profiles is on the same map, within 10
        /// cells and counts as a friendly rival; the first such partner ends the search.
        /// </summary>
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            RimRelationsComponent component = RimRelationsUtility.Component;
            if (!RimRelationsSettingsUtility.Settings.EnableMoodEffects || component == null || p == null || !RimRelationsUtility.IsPlayerRelationPawn(p) || p.Map == null)
            {
                return ThoughtState.Inactive;
            }

            foreach (BondProfile profile in component.ActiveProfilesFor(p))
            {
                Pawn other = RimRelationsUtility.OtherPawn(profile, p);
                if (other == null || other.Map != p.Map || other.Position.DistanceTo(p.Position) > 10f)
                {
                    continue;
                }

                if (RimRelationsUtility.IsFriendlyRival(profile))
                {
                    return ThoughtState.ActiveDefault;
                }
            }

            return ThoughtState.Inactive;
        }
    }

    public class ThoughtWorker_ProtectorBond : ThoughtWorker
    {
        /// <summary>
        /// Needs both the mood and the protection settings. Each nearby player-relation pawn within
        /// 10 cells is scored with p first (stage 0), then with p second (stage 1); the first score
        /// of 12 or more decides the stage, so the spawn order of pawns can choose between stages.
        /// </summary>
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            if (!RimRelationsSettingsUtility.Settings.EnableMoodEffects || !RimRelationsSettingsUtility.Settings.EnableProtection || p == null || !RimRelationsUtility.IsPlayerRelationPawn(p) || p.Map == null)
            {
                return ThoughtState.Inactive;
            }

            foreach (Pawn other in p.Map.mapPawns.AllPawnsSpawned.Where(other => other != p && RimRelationsUtility.IsPlayerRelationPawn(other) && other.Position.DistanceTo(p.Position) <= 10f))
            {
                if (RimRelationsUtility.ProtectionRoleScore(p, other) >= 12f)
                {
                    return ThoughtState.ActiveAtStage(0);
                }

                if (RimRelationsUtility.ProtectionRoleScore(other, p) >= 12f)
                {
                    return ThoughtState.ActiveAtStage(1);
                }
            }

            return ThoughtState.Inactive;
        }
    }

    public class ThoughtWorker_ResentfulBond : ThoughtWorker
    {
        /// <summary>
        /// Takes the highest HiddenResentment among active profiles, starting from 0 so negative
        /// values never count. At least 45 gives stage 1 and at least 24 gives stage 0. Example:
        /// profiles at 10 and 30 give stage 0.
        /// </summary>
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            RimRelationsComponent component = RimRelationsUtility.Component;
            if (!RimRelationsSettingsUtility.Settings.EnableMoodEffects || component == null || p == null || !RimRelationsUtility.IsPlayerRelationPawn(p))
            {
                return ThoughtState.Inactive;
            }

            float hidden = 0f;
            foreach (BondProfile profile in component.ActiveProfilesFor(p))
            {
                if (profile.HiddenResentment > hidden)
                {
                    hidden = profile.HiddenResentment;
                }
            }

            if (hidden >= 45f)
            {
                return ThoughtState.ActiveAtStage(1);
            }

            if (hidden >= 24f)
            {
                return ThoughtState.ActiveAtStage(0);
            }

            return ThoughtState.Inactive;
        }
    }
}
