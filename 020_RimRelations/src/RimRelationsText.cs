/*
 * Turns stored English memory labels into translated display text for a pawn viewing a social
 * memory. First the label is rewritten for the viewer. If either participant id is negative, it
 * becomes a neutral noun phrase. If the viewer is the actor, a first-person phrase becomes its
 * third-person form. The result is then looked up in a fixed table of translation keys and passed
 * through Verse's Translate, and labels not in the table come back untranslated. ShouldShowMemory
 * follows the same path to decide whether a memory is listed at all.
 */
using System.Collections.Generic;
using Verse;

namespace RimRelations
{
    /// <summary>
    /// Static helpers with no per-call state: each method works only from its arguments and the key
    /// table, which nothing here modifies after it is built, so calls can happen in any order.
    /// </summary>
    public static class RimRelationsText
    {
        /// <summary>
        /// Maps each label the rewriting methods can produce to a translation key. Most actions
        /// appear in up to three forms: first person ("hit me"), third person for when the viewer
        /// is the actor ("hit them"), and neutral for when a participant id is negative ("harm"). A
        /// rewritten label with no entry here falls through untranslated, so any new label added to
        /// the rewrite chains below needs a matching entry. Lookups use the default comparer, so
        /// matching is exact and case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, string> MemoryKeys = new Dictionary<string, string>
        {
            { "treated me", "RR_MemoryTreatedMe" },
            { "treated them", "RR_MemoryTreatedThem" },
            { "medical care", "RR_MemoryMedicalCare" },
            { "rescued me", "RR_MemoryRescuedMe" },
            { "rescued them", "RR_MemoryRescuedThem" },
            { "rescue", "RR_MemoryRescue" },
            { "hit me", "RR_MemoryHitMe" },
            { "hit them", "RR_MemoryHitThem" },
            { "hurt me", "RR_MemoryHurtMe" },
            { "hurt them", "RR_MemoryHurtThem" },
            { "harm", "RR_MemoryHarm" },
            { "hurt my animal", "RR_MemoryHurtMyAnimal" },
            { "hurt their animal", "RR_MemoryHurtTheirAnimal" },
            { "animal harmed", "RR_MemoryAnimalHarmed" },
            { "hurt my friend", "RR_MemoryHurtMyFriend" },
            { "hurt their friend", "RR_MemoryHurtTheirFriend" },
            { "friend harmed", "RR_MemoryFriendHarmed" },
            { "insulted me", "RR_MemoryInsultedMe" },
            { "insulted them", "RR_MemoryInsultedThem" },
            { "insult", "RR_MemoryInsult" },
            { "slighted me", "RR_MemorySlightedMe" },
            { "slighted them", "RR_MemorySlightedThem" },
            { "slight", "RR_MemorySlight" },
            { "chatted with me", "RR_MemoryChattedWithMe" },
            { "chatted with them", "RR_MemoryChattedWithThem" },
            { "chat", "RR_MemoryChat" },
            { "had a deep talk with me", "RR_MemoryDeepTalkWithMe" },
            { "had a deep talk with them", "RR_MemoryDeepTalkWithThem" },
            { "deep talk", "RR_MemoryDeepTalk" },
            { "romanced me", "RR_MemoryRomancedMe" },
            { "romanced them", "RR_MemoryRomancedThem" },
            { "romance", "RR_MemoryRomance" },
            { "rejected me", "RR_MemoryRejectedMe" },
            { "rejected them", "RR_MemoryRejectedThem" },
            { "rejection", "RR_MemoryRejection" },
            { "became my lover", "RR_MemoryBecameMyLover" },
            { "became their lover", "RR_MemoryBecameTheirLover" },
            { "new lovers", "RR_MemoryNewLovers" },
            { "broke up with me", "RR_MemoryBrokeUpWithMe" },
            { "broke up with them", "RR_MemoryBrokeUpWithThem" },
            { "breakup", "RR_MemoryBreakup" },
            { "divorce", "RR_MemoryDivorce" },
            { "cheated on me", "RR_MemoryCheatedOnMe" },
            { "cheated on them", "RR_MemoryCheatedOnThem" },
            { "affair", "RR_MemoryAffair" },
            { "fought me", "RR_MemoryFoughtMe" },
            { "fought them", "RR_MemoryFoughtThem" },
            { "social fight", "RR_MemorySocialFight" },
            { "tried to convert me", "RR_MemoryTriedToConvertMe" },
            { "tried to convert them", "RR_MemoryTriedToConvertThem" },
            { "conversion attempt", "RR_MemoryConversionAttempt" },
            { "recruited me", "RR_MemoryRecruitedMe" },
            { "recruited them", "RR_MemoryRecruitedThem" },
            { "recruitment", "RR_MemoryRecruitment" },
            { "enslaved me", "RR_MemoryEnslavedMe" },
            { "enslaved them", "RR_MemoryEnslavedThem" },
            { "enslavement", "RR_MemoryEnslavement" },
            { "released me", "RR_MemoryReleasedMe" },
            { "released them", "RR_MemoryReleasedThem" },
            { "release", "RR_MemoryRelease" },
            { "executed me", "RR_MemoryExecutedMe" },
            { "executed them", "RR_MemoryExecutedThem" },
            { "execution", "RR_MemoryExecution" },
            { "executed someone close to me", "RR_MemoryExecutedSomeoneCloseToMe" },
            { "executed someone close to them", "RR_MemoryExecutedSomeoneCloseToThem" },
            { "witnessed execution", "RR_MemoryWitnessedExecution" },
            { "arrested me", "RR_MemoryArrestedMe" },
            { "arrested them", "RR_MemoryArrestedThem" },
            { "arrest", "RR_MemoryArrest" },
            { "fed me", "RR_MemoryFedMe" },
            { "fed them", "RR_MemoryFedThem" },
            { "feeding", "RR_MemoryFeeding" },
            { "carried me to safety", "RR_MemoryCarriedMeToSafety" },
            { "carried them to safety", "RR_MemoryCarriedThemToSafety" },
            { "carried to safety", "RR_MemoryCarriedToSafety" },
            { "fed baby", "RR_MemoryFedBaby" },
            { "carried baby to safety", "RR_MemoryCarriedBabyToSafety" },
            { "played with baby", "RR_MemoryPlayedWithBaby" },
            { "cared for me", "RR_MemoryCaredForMe" },
            { "cared for them", "RR_MemoryCaredForThem" },
            { "close care", "RR_MemoryCloseCare" },
            { "helped someone close to me", "RR_MemoryHelpedSomeoneCloseToMe" },
            { "helped someone close to them", "RR_MemoryHelpedSomeoneCloseToThem" },
            { "kindness witnessed", "RR_MemoryKindnessWitnessed" },
            { "treated someone close to me", "RR_MemoryTreatedSomeoneCloseToMe" },
            { "treated someone close to them", "RR_MemoryTreatedSomeoneCloseToThem" },
            { "rescued someone close to me", "RR_MemoryRescuedSomeoneCloseToMe" },
            { "rescued someone close to them", "RR_MemoryRescuedSomeoneCloseToThem" },
            { "fed someone close to me", "RR_MemoryFedSomeoneCloseToMe" },
            { "fed someone close to them", "RR_MemoryFedSomeoneCloseToThem" },
            { "carried someone close to safety", "RR_MemoryCarriedSomeoneCloseToSafety" },
            { "released someone close to me", "RR_MemoryReleasedSomeoneCloseToMe" },
            { "released someone close to them", "RR_MemoryReleasedSomeoneCloseToThem" },
            { "recruited someone close to me", "RR_MemoryRecruitedSomeoneCloseToMe" },
            { "recruited someone close to them", "RR_MemoryRecruitedSomeoneCloseToThem" },
            { "hurt someone close to me", "RR_MemoryHurtSomeoneCloseToMe" },
            { "hurt someone close to them", "RR_MemoryHurtSomeoneCloseToThem" },
            { "cruelty witnessed", "RR_MemoryCrueltyWitnessed" },
            { "insulted someone close to me", "RR_MemoryInsultedSomeoneCloseToMe" },
            { "insulted someone close to them", "RR_MemoryInsultedSomeoneCloseToThem" },
            { "slighted someone close to me", "RR_MemorySlightedSomeoneCloseToMe" },
            { "slighted someone close to them", "RR_MemorySlightedSomeoneCloseToThem" },
            { "fought someone close to me", "RR_MemoryFoughtSomeoneCloseToMe" },
            { "fought someone close to them", "RR_MemoryFoughtSomeoneCloseToThem" },
            { "arrested someone close to me", "RR_MemoryArrestedSomeoneCloseToMe" },
            { "arrested someone close to them", "RR_MemoryArrestedSomeoneCloseToThem" },
            { "enslaved someone close to me", "RR_MemoryEnslavedSomeoneCloseToMe" },
            { "enslaved someone close to them", "RR_MemoryEnslavedSomeoneCloseToThem" },
            { "rejected someone close to me", "RR_MemoryRejectedSomeoneCloseToMe" },
            { "rejected someone close to them", "RR_MemoryRejectedSomeoneCloseToThem" },
            { "left someone close to me", "RR_MemoryLeftSomeoneCloseToMe" },
            { "left someone close to them", "RR_MemoryLeftSomeoneCloseToThem" },
            { "cheated on someone close to me", "RR_MemoryCheatedOnSomeoneCloseToMe" },
            { "cheated on someone close to them", "RR_MemoryCheatedOnSomeoneCloseToThem" },
            { "pressured someone close to me", "RR_MemoryPressuredSomeoneCloseToMe" },
            { "pressured someone close to them", "RR_MemoryPressuredSomeoneCloseToThem" },
            { "made peace", "RR_MemoryMadePeace" },
            { "small sabotage", "RR_MemorySmallSabotage" },
            { "shared intimacy", "RR_MemorySharedIntimacy" },
            { "personality clicked", "RR_MemoryPersonalityClicked" },
            { "personality clash", "RR_MemoryPersonalityClash" },
            { "shared a good talk", "RR_MemorySharedGoodTalk" },
            { "helped each other", "RR_MemoryHelpedEachOther" },
            { "circle talk", "RR_MemoryCircleTalk" },
            { "inside joke", "RR_MemoryInsideJoke" },
            { "cold exchange", "RR_MemoryColdExchange" },
            { "small argument", "RR_MemorySmallArgument" },
            { "friendly contest", "RR_MemoryFriendlyContest" },
            { "felt safe", "RR_MemoryFeltSafe" },
            { "admired them", "RR_MemoryAdmiredThem" },
            { "got angry", "RR_MemoryGotAngry" },
            { "old grudge", "RR_MemoryOldGrudge" }
        };

        /// <summary>
        /// Translates a raw label with no viewer context. Null gives the "RR_None" text. A label
        /// found in the table gives its key's translation, for example "insult" becomes the
        /// translation of "RR_MemoryInsult". Any other string, including the empty string, comes
        /// back exactly as given.
        /// </summary>
        public static string MemoryLabel(string label)
        {
            // Checked before the lookup because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key.
            if (label == null)
            {
                return "RR_None".Translate();
            }

            string key;
            // Labels that differ from a table key only in case or spacing miss here and reach the
            // pass-through below.
            if (MemoryKeys.TryGetValue(label, out key))
            {
                // Translate returns a TaggedString, which converts implicitly to the string return
                // type.
                return key.Translate();
            }

            // Unknown labels keep their raw text, so a memory whose label is outside the table
            // still has something non-empty to display.
            return label;
        }

        /// <summary>
        /// Rewrites the memory's label for the viewer's point of view, then translates it through
        /// the single-argument overload. The viewer may be null, in which case only the negative-id
        /// neutral rewrite can apply and first-person labels stay as stored.
        /// </summary>
        public static string MemoryLabel(SocialMemoryEntry memory, Pawn viewer)
        {
            if (memory == null)
            {
                return "RR_None".Translate();
            }

            // The rewrite works on this local only; reassigning it never changes the label stored
            // on the memory.
            string label = memory.Label;
            // The negative-id check comes first, so it wins even when the viewer is the actor.
            // With actor id 5, target id -1 and viewer id 5, "hit me" becomes "harm", not "hit
            // them".
            if (memory.ActorPawnId < 0 || memory.TargetPawnId < 0)
            {
                label = NeutralDirectedLabel(label);
            }
            else if (viewer != null && memory.ActorPawnId == viewer.thingIDNumber)
            {
                // The viewer performed the action, so each first-person label is flipped to its
                // third-person form, and each result has its own table entry. Labels with no "me"
                // form, such as "made peace" or "old grudge", and any unlisted label match nothing
                // here and stay unchanged.
                if (label == "treated me") label = "treated them";
                else if (label == "rescued me") label = "rescued them";
                else if (label == "hit me") label = "hit them";
                else if (label == "hurt me") label = "hurt them";
                else if (label == "hurt my animal") label = "hurt their animal";
                else if (label == "hurt my friend") label = "hurt their friend";
                else if (label == "insulted me") label = "insulted them";
                else if (label == "slighted me") label = "slighted them";
                else if (label == "chatted with me") label = "chatted with them";
                else if (label == "had a deep talk with me") label = "had a deep talk with them";
                else if (label == "romanced me") label = "romanced them";
                else if (label == "rejected me") label = "rejected them";
                else if (label == "became my lover") label = "became their lover";
                else if (label == "broke up with me") label = "broke up with them";
                else if (label == "cheated on me") label = "cheated on them";
                else if (label == "fought me") label = "fought them";
                else if (label == "tried to convert me") label = "tried to convert them";
                else if (label == "recruited me") label = "recruited them";
                else if (label == "enslaved me") label = "enslaved them";
                else if (label == "released me") label = "released them";
                else if (label == "executed me") label = "executed them";
                else if (label == "executed someone close to me") label = "executed someone close to them";
                else if (label == "arrested me") label = "arrested them";
                else if (label == "fed me") label = "fed them";
                else if (label == "carried me to safety") label = "carried them to safety";
                else if (label == "cared for me") label = "cared for them";
                else if (label == "helped someone close to me") label = "helped someone close to them";
                else if (label == "treated someone close to me") label = "treated someone close to them";
                else if (label == "rescued someone close to me") label = "rescued someone close to them";
                else if (label == "fed someone close to me") label = "fed someone close to them";
                else if (label == "released someone close to me") label = "released someone close to them";
                else if (label == "recruited someone close to me") label = "recruited someone close to them";
                else if (label == "hurt someone close to me") label = "hurt someone close to them";
                else if (label == "insulted someone close to me") label = "insulted someone close to them";
                else if (label == "slighted someone close to me") label = "slighted someone close to them";
                else if (label == "fought someone close to me") label = "fought someone close to them";
                else if (label == "arrested someone close to me") label = "arrested someone close to them";
                else if (label == "enslaved someone close to me") label = "enslaved someone close to them";
                else if (label == "rejected someone close to me") label = "rejected someone close to them";
                else if (label == "left someone close to me") label = "left someone close to them";
                else if (label == "cheated on someone close to me") label = "cheated on someone close to them";
                else if (label == "pressured someone close to me") label = "pressured someone close to them";
            }

            // A null stored label passes unchanged through both rewrites, so it reaches the
            // overload as null and comes back as the "RR_None" text rather than null.
            return MemoryLabel(label);
        }

        /// <summary>
        /// Decides whether a memory is listed for the viewer. A null memory is not listed. A memory
        /// whose actor is the viewer and whose target id is not negative is rejected before any
        /// label is built. Any other memory is listed when its final label is non-empty.
        /// </summary>
        public static bool ShouldShowMemory(SocialMemoryEntry memory, Pawn viewer)
        {
            if (memory == null)
            {
                return false;
            }

            // After this early return, any memory whose actor is the viewer has a negative target
            // id, so MemoryLabel gives it the neutral form, for example "hit me" becomes "harm".
            if (viewer != null && memory.ActorPawnId == viewer.thingIDNumber && memory.TargetPawnId >= 0)
            {
                return false;
            }

            // NullOrEmpty is the Verse string extension. An empty stored label is not a table key
            // and passes through every step as "", so that memory is hidden. A null stored label
            // instead becomes the "RR_None" text and is shown.
            return !MemoryLabel(memory, viewer).NullOrEmpty();
        }

        /// <summary>
        /// Rewrites a first-person label into a noun phrase with no direction, used by MemoryLabel
        /// when either participant id is negative. The checks run in order and return at the first
        /// match.
        /// </summary>
        private static string NeutralDirectedLabel(string label)
        {
            // For example, "treated me" becomes "medical care", which the table maps to
            // "RR_MemoryMedicalCare".
            if (label == "treated me") return "medical care";
            if (label == "rescued me") return "rescue";
            // Two stored labels collapse to the same neutral phrase, so the neutral view shows a
            // hit and a hurt identically.
            if (label == "hit me" || label == "hurt me") return "harm";
            if (label == "hurt my animal") return "animal harmed";
            if (label == "hurt my friend") return "friend harmed";
            if (label == "insulted me") return "insult";
            if (label == "slighted me") return "slight";
            if (label == "chatted with me") return "chat";
            if (label == "had a deep talk with me") return "deep talk";
            if (label == "romanced me") return "romance";
            if (label == "rejected me") return "rejection";
            if (label == "became my lover") return "new lovers";
            if (label == "broke up with me") return "breakup";
            if (label == "cheated on me") return "affair";
            if (label == "fought me") return "social fight";
            if (label == "tried to convert me") return "conversion attempt";
            if (label == "recruited me") return "recruitment";
            if (label == "enslaved me") return "enslavement";
            if (label == "released me") return "release";
            if (label == "executed me") return "execution";
            if (label == "arrested me") return "arrest";
            if (label == "fed me") return "feeding";
            if (label == "carried me to safety") return "carried to safety";
            if (label == "cared for me") return "close care";
            // Of the "someone close to me" labels, only this one and the next have a neutral form;
            // each becomes a witness-style phrase.
            if (label == "helped someone close to me") return "kindness witnessed";
            if (label == "hurt someone close to me") return "cruelty witnessed";
            // Anything else is returned as stored. For example, "executed someone close to me"
            // keeps its first-person wording and is translated through its own table entry.
            return label;
        }
    }
}
