/*
 * Public entry point for other code to read and write pair relationship data. TryGetBond copies a
 * stored profile into a read-only snapshot. Each TryRecord method checks the pair with CanRecord,
 * and checks for a non-empty label where one is taken, then forwards the call to
 * RimRelationsUtility. Rejection is reported as false rather than as an exception.
 */
using Verse;

namespace RimRelations
{
    public static class RimRelationsApi
    {
        /// <summary>
        /// False until the relations component exists. TryGetBond and the record methods also check
        /// it themselves, but IsTrackedPawn does not.
        /// </summary>
        public static bool IsReady => RimRelationsUtility.Component != null;

        public static bool IsTrackedPawn(Pawn pawn)
        {
            return RimRelationsUtility.IsPlayerRelationPawn(pawn);
        }

        /// <summary>
        /// Returns false with a null snapshot for null or identical pawns, before the component
        /// exists, or when no profile exists for the pair. Unlike the record methods, it does not
        /// require either pawn to be tracked. The snapshot is a copy, so it does not follow later
        /// changes to the bond.
        /// </summary>
        public static bool TryGetBond(Pawn first, Pawn second, out RimRelationsBondSnapshot snapshot)
        {
            snapshot = null;
            if (first == null || second == null || first == second || !IsReady)
            {
                return false;
            }

            var profile = RimRelationsUtility.Component.TryGet(first, second);
            if (profile == null)
            {
                return false;
            }

            snapshot = new RimRelationsBondSnapshot(profile);
            return true;
        }

        /// <summary>
        /// The deltas and cooldownTicks are forwarded unchanged, with no range checks here. True
        /// only means the call passed the checks and was forwarded, not that any value changed.
        /// </summary>
        public static bool TryRecordSocialEvent(
            Pawn actor,
            Pawn target,
            string memoryLabel,
            float memoryWeight,
            float trustDelta,
            float respectDelta,
            float angerDelta,
            float admirationDelta,
            float rivalryDelta,
            int cooldownTicks)
        {
            if (!CanRecord(actor, target) || memoryLabel.NullOrEmpty())
            {
                return false;
            }

            RimRelationsUtility.RecordDirectedSocialEvent(
                actor,
                target,
                memoryLabel,
                memoryWeight,
                trustDelta,
                respectDelta,
                angerDelta,
                admirationDelta,
                rivalryDelta,
                cooldownTicks);
            return true;
        }

        public static bool TryRecordHelpfulEvent(Pawn helper, Pawn helped, string memoryLabel, float careWeight)
        {
            if (!CanRecord(helper, helped) || memoryLabel.NullOrEmpty())
            {
                return false;
            }

            RimRelationsUtility.RecordHelpfulEvent(helper, helped, memoryLabel, careWeight);
            return true;
        }

        /// <summary>
        /// damageOrSeverity is passed through as given. As with every record method that takes a
        /// label, memoryLabel must be non-empty.
        /// </summary>
        public static bool TryRecordHarmfulEvent(Pawn attacker, Pawn victim, string memoryLabel, float damageOrSeverity)
        {
            if (!CanRecord(attacker, victim) || memoryLabel.NullOrEmpty())
            {
                return false;
            }

            RimRelationsUtility.RecordHarmfulEvent(attacker, victim, memoryLabel, damageOrSeverity);
            return true;
        }

        /// <summary>
        /// There is no label here, so only the pair checks apply.
        /// </summary>
        public static bool TryRecordExecution(Pawn executor, Pawn executed)
        {
            if (!CanRecord(executor, executed))
            {
                return false;
            }

            RimRelationsUtility.RecordExecutionEvent(executor, executed);
            return true;
        }

        /// <summary>
        /// relationDefName acts as the label and must be non-empty.
        /// </summary>
        public static bool TryRecordRelationEnded(Pawn first, Pawn second, string relationDefName)
        {
            if (!CanRecord(first, second) || relationDefName.NullOrEmpty())
            {
                return false;
            }

            RimRelationsUtility.RecordRelationEndedEvent(first, second, relationDefName);
            return true;
        }

        public static bool TryRecordSharedIntimacy(Pawn first, Pawn second)
        {
            if (!CanRecord(first, second))
            {
                return false;
            }

            RimRelationsUtility.RecordSharedIntimacyEvent(first, second);
            return true;
        }

        /// <summary>
        /// Reaches the same utility call as the conversation patch's Postfix, but here the pair
        /// must pass CanRecord. The personalityFactor comes from the caller rather than being
        /// computed, for example by RimPsycheCompatUtility.PersonalityFactor.
        /// </summary>
        public static bool TryRecordPersonalityConversation(Pawn first, Pawn second, float alignment, float firstOpinionOffset, float secondOpinionOffset, float personalityFactor)
        {
            if (!CanRecord(first, second))
            {
                return false;
            }

            RimRelationsUtility.RecordPersonalityConversationEvent(first, second, alignment, firstOpinionOffset, secondOpinionOffset, personalityFactor);
            return true;
        }

        /// <summary>
        /// IsReady is tested first, so nothing else runs while the component is missing. After
        /// that, both pawns must be non-null, distinct and accepted by IsPlayerRelationPawn.
        /// </summary>
        private static bool CanRecord(Pawn first, Pawn second)
        {
            return IsReady && first != null && second != null && first != second && IsTrackedPawn(first) && IsTrackedPawn(second);
        }

        /// <summary>
        /// Ready-made strings for the memoryLabel arguments. The record methods accept any
        /// non-empty string and never compare against these.
        /// </summary>
        public static class MemoryLabels
        {
            public const string TreatedMe = "treated me";
            public const string RescuedMe = "rescued me";
            public const string HitMe = "hit me";
            public const string HurtMe = "hurt me";
            public const string HurtMyAnimal = "hurt my animal";
            public const string HurtMyFriend = "hurt my friend";
            public const string InsultedMe = "insulted me";
            public const string SlightedMe = "slighted me";
            public const string ChattedWithMe = "chatted with me";
            public const string DeepTalkWithMe = "had a deep talk with me";
            public const string RomancedMe = "romanced me";
            public const string RejectedMe = "rejected me";
            public const string BecameMyLover = "became my lover";
            public const string BrokeUpWithMe = "broke up with me";
            public const string CheatedOnMe = "cheated on me";
            public const string FoughtMe = "fought me";
            public const string TriedToConvertMe = "tried to convert me";
            public const string RecruitedMe = "recruited me";
            public const string EnslavedMe = "enslaved me";
            public const string ReleasedMe = "released me";
            public const string ExecutedMe = "executed me";
            public const string ArrestedMe = "arrested me";
            public const string FedMe = "fed me";
            public const string CarriedMeToSafety = "carried me to safety";
            public const string FedBaby = "fed baby";
            public const string CarriedBabyToSafety = "carried baby to safety";
            public const string PlayedWithBaby = "played with baby";
            public const string SharedIntimacy = "shared intimacy";
            public const string PersonalityClicked = "personality clicked";
            public const string PersonalityClash = "personality clash";
        }
    }
}
