/*
 * Turns social memories into short spoken lines in the play log and feeds recent social history to
 * the RimTalk mod. RimTalk and Bubbles are reached only through reflection and type lookup, so
 * nothing here needs either to be installed. NotifyMemory is the entry point: it makes one attempt
 * to register RimTalk hooks, then maps a memory label to a fixed line and logs it as a
 * RimRelationsSpeechLogEntry if Bubbles is present, both pawns resolve and the speaker is off
 * cooldown. The cooldown dictionary and the hook flags are static, shared by all calls for the
 * whole session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RimWorld;
using Verse;

namespace RimRelations
{
    public static class RimRelationsSpeechBridge
    {
        /// <summary>
        /// Minimum ticks between two logged lines from the same speaker.
        /// </summary>
        private const int SpeechCooldownTicks = 3500;
        /// <summary>
        /// Keyed by the speaker's thingIDNumber, holding the tick of their last logged line; it is
        /// not saved with the game.
        /// </summary>
        private static readonly Dictionary<int, int> LastSpeechTicks = new Dictionary<int, int>();
        private static bool rimTalkHooksRegistered;
        private static bool rimTalkHooksAttempted;

        public static void TryRegisterRimTalkHooks()
        {
            // The attempted flag is set before any lookup, so registration is tried once per
            // session, even when RimTalk is absent or the attempt throws.
            if (rimTalkHooksRegistered || rimTalkHooksAttempted)
            {
                return;
            }

            rimTalkHooksAttempted = true;
            try
            {
                Type apiType = GenTypes.GetTypeInAnyAssembly("RimTalk.API.RimTalkPromptAPI");
                if (apiType == null)
                {
                    return;
                }

                MethodInfo registerPawnVariable = apiType.GetMethod(
                    "RegisterPawnVariable",
                    BindingFlags.Public | BindingFlags.Static);
                if (registerPawnVariable == null)
                {
                    return;
                }

                // Arguments are passed by position to RimTalk's RegisterPawnVariable: a variable
                // name, a description, the callback producing its text, a source name, and 50.
                registerPawnVariable.Invoke(null, new object[]
                {
                    "rimrelations_recent_history",
                    "Recent RimRelations social history for this pawn.",
                    new Func<Pawn, string>(RecentHistoryForRimTalk),
                    "RimRelations",
                    50
                });

                TryInjectRimTalkPawnSection(apiType);
                // Set only after both the variable and the pawn section calls return; an exception
                // in the section injection reaches the catch below with the variable already
                // registered.
                rimTalkHooksRegistered = true;
                Log.Message("[RimRelations] Registered RimTalk prompt context.");
            }
            catch (Exception ex)
            {
                Log.Warning("[RimRelations] Could not register RimTalk prompt context: " + ex.Message);
            }
        }

        /// <summary>
        /// Needs the method plus two nested types, named with the reflection '+' separator; if any
        /// is missing it returns quietly and no section is added.
        /// </summary>
        private static void TryInjectRimTalkPawnSection(Type apiType)
        {
            MethodInfo injectPawnSection = apiType.GetMethod(
                "InjectPawnSection",
                BindingFlags.Public | BindingFlags.Static);
            Type contextType = GenTypes.GetTypeInAnyAssembly("RimTalk.API.ContextCategories+Pawn");
            Type injectPositionType = GenTypes.GetTypeInAnyAssembly("RimTalk.API.ContextHookRegistry+InjectPosition");
            if (injectPawnSection == null || contextType == null || injectPositionType == null)
            {
                return;
            }

            FieldInfo socialContext = contextType.GetField("Social", BindingFlags.Public | BindingFlags.Static);
            if (socialContext == null)
            {
                return;
            }

            object contextValue = socialContext.GetValue(null);
            // Converts the name "After" into a value of RimTalk's enum so it can be passed through
            // Invoke without a compile-time reference.
            object afterPosition = Enum.Parse(injectPositionType, "After");
            injectPawnSection.Invoke(null, new object[]
            {
                "RimRelations",
                "RimRelations recent social history",
                contextValue,
                afterPosition,
                new Func<Pawn, string>(RecentHistorySectionForRimTalk),
                50
            });
        }

        public static void NotifyMemory(BondProfile profile, SocialMemoryEntry memory)
        {
            // A memory with no label cannot map to a line in LineFor, so it is rejected before any
            // lookup.
            if (profile == null || profile.Key == null || memory == null || memory.Label.NullOrEmpty())
            {
                return;
            }

            TryRegisterRimTalkHooks();
            if (!BubblesLoaded() || Find.PlayLog == null)
            {
                return;
            }

            Pawn speaker;
            Pawn listener;
            if (!TryResolveSpeaker(profile, memory, out speaker, out listener) || !CanSpeak(speaker))
            {
                return;
            }

            int now = Find.TickManager == null ? 0 : Find.TickManager.TicksGame;
            int lastSpeechTicks;
            // Suppresses the line while under cooldown: with a last line at tick 10000, a memory
            // at 12000 is skipped and one at 13500 speaks. The now >= last check ignores entries
            // from a later tick, such as ones left over from another loaded game.
            if (LastSpeechTicks.TryGetValue(speaker.thingIDNumber, out lastSpeechTicks) && now >= lastSpeechTicks && now - lastSpeechTicks < SpeechCooldownTicks)
            {
                return;
            }

            string line = LineFor(memory.Label, speaker, listener);
            if (line.NullOrEmpty())
            {
                return;
            }

            // The cooldown is recorded only once a line is actually logged, so an unmapped label
            // does not use up the speaker's turn.
            LastSpeechTicks[speaker.thingIDNumber] = now;
            Find.PlayLog.Add(new RimRelationsSpeechLogEntry(speaker, listener, line));
        }

        /// <summary>
        /// Speech entries are logged only when the Bubbles mod's type is found, since this gate
        /// checks for nothing else.
        /// </summary>
        private static bool BubblesLoaded()
        {
            return GenTypes.GetTypeInAnyAssembly("Bubbles.Core.Bubbler") != null;
        }

        /// <summary>
        /// The memory's target speaks to its actor, falling back to the profile's second and first
        /// pawns when an id is negative. If that speaker is not among spawned colonists, the first
        /// pawn speaks to the second instead. Succeeds whenever a speaker is found; the listener
        /// may still be null.
        /// </summary>
        private static bool TryResolveSpeaker(BondProfile profile, SocialMemoryEntry memory, out Pawn speaker, out Pawn listener)
        {
            speaker = null;
            listener = null;
            int speakerId = memory.TargetPawnId >= 0 ? memory.TargetPawnId : profile.Key.SecondPawnId;
            int listenerId = memory.ActorPawnId >= 0 ? memory.ActorPawnId : profile.Key.FirstPawnId;
            speaker = PawnById(speakerId);
            listener = PawnById(listenerId);
            if (speaker == null)
            {
                speaker = PawnById(profile.Key.FirstPawnId);
                listener = PawnById(profile.Key.SecondPawnId);
            }

            return speaker != null;
        }

        private static Pawn PawnById(int id)
        {
            if (id < 0)
            {
                return null;
            }

            // Only spawned colonists are searched, so a pawn off the map or dead resolves to null.
            return RimRelationsUtility.AllSpawnedColonists().FirstOrDefault(pawn => pawn.thingIDNumber == id);
        }

        private static bool CanSpeak(Pawn pawn)
        {
            return pawn != null && pawn.Spawned && pawn.Map != null && !pawn.DeadOrDowned && RimRelationsUtility.IsPlayerRelationPawn(pawn);
        }

        /// <summary>
        /// Returns up to four "Name: summary" entries joined by "; ", skipping profiles whose other
        /// pawn cannot be resolved; both fallback texts begin with "No ".
        /// </summary>
        private static string RecentHistoryForRimTalk(Pawn pawn)
        {
            RimRelationsComponent component = RimRelationsUtility.Component;
            if (pawn == null || component == null)
            {
                return "No RimRelations history.";
            }

            List<string> lines = component.ActiveProfilesFor(pawn)
                .Select(profile =>
                {
                    Pawn other = RimRelationsUtility.OtherPawn(profile, pawn);
                    return other == null ? null : other.LabelShortCap + ": " + profile.RecentMemorySummary;
                })
                .Where(line => !line.NullOrEmpty())
                .Take(4)
                .ToList();

            return lines.Count == 0 ? "No recent RimRelations history." : string.Join("; ", lines.ToArray());
        }

        private static string RecentHistorySectionForRimTalk(Pawn pawn)
        {
            string history = RecentHistoryForRimTalk(pawn);
            // Relies on the "No " prefix of the fallback texts to return an empty section when
            // there is no history.
            return history.StartsWith("No ") ? string.Empty : "RimRelations recent social history: " + history;
        }

        /// <summary>
        /// Labels must match exactly; any other label yields null, and NotifyMemory then logs
        /// nothing.
        /// </summary>
        private static string LineFor(string label, Pawn speaker, Pawn listener)
        {
            switch (label)
            {
                case "circle talk": return "This feels like our little corner of the colony.";
                case "inside joke": return "You still remember that? Good.";
                case "shared a good talk": return "I needed that talk.";
                case "helped each other": return "We make a decent team.";
                case "chatted with me": return "It is good to talk for a bit.";
                case "had a deep talk with me": return "Thanks for really listening.";
                case "treated me": return "Careful hands. Thank you.";
                case "rescued me": return "I owe you for getting me out.";
                case "fed me": return "Thanks. I needed that.";
                case "carried me to safety": return "You got me somewhere safe.";
                case "recruited me": return "Maybe I can belong here.";
                case "released me": return "Freedom feels strange. Good, though.";
                case "hurt me": return "That hurt. I will remember it.";
                case "hit me": return "Watch it.";
                case "fought me": return "I am not over that fight.";
                case "insulted me": return "You did not have to say that.";
                case "slighted me": return "I heard that.";
                case "small argument": return "We are not done talking about this.";
                case "cold exchange": return "Fine. Be that way.";
                case "rejected me": return "That stings.";
                case "broke up with me": return "So that is it, then.";
                case "small sabotage": return "Petty, maybe. Still worth it.";
                case "hurt my friend": return "You hurt someone I care about.";
                case "hurt someone close to me": return "You crossed a line.";
                case "made peace": return "Let us try to leave it there.";
                case "personality clicked": return "You get it. That is rare.";
                case "personality clash": return "We are not built the same.";
                default: return null;
            }
        }
    }

    /// <summary>
    /// Stores pawn ids rather than pawn references, so a saved entry resolves its pawns again by id
    /// when read.
    /// </summary>
    public class RimRelationsSpeechLogEntry : LogEntry
    {
        private string text;
        private int speakerId = -1;
        private int listenerId = -1;

        /// <summary>
        /// Parameterless constructor used when the game recreates the entry from a save before
        /// ExposeData fills in the fields.
        /// </summary>
        public RimRelationsSpeechLogEntry() : base(LogEntryDefOf.MeleeAttack)
        {
        }

        public RimRelationsSpeechLogEntry(Pawn speaker, Pawn listener, string text) : this()
        {
            speakerId = speaker == null ? -1 : speaker.thingIDNumber;
            listenerId = listener == null ? -1 : listener.thingIDNumber;
            this.text = text;
        }

        public override bool Concerns(Thing t)
        {
            Pawn pawn = t as Pawn;
            // Matches on stored ids, so this works even when the pawn is no longer among spawned
            // colonists, unlike GetConcerns.
            return pawn != null && (pawn.thingIDNumber == speakerId || pawn.thingIDNumber == listenerId);
        }

        public override IEnumerable<Thing> GetConcerns()
        {
            // Either pawn is left out when it is no longer a spawned colonist, so this can yield
            // one pawn or none.
            Pawn speaker = PawnById(speakerId);
            Pawn listener = PawnById(listenerId);
            if (speaker != null)
            {
                yield return speaker;
            }

            if (listener != null)
            {
                yield return listener;
            }
        }

        protected override string ToGameStringFromPOV_Worker(Thing pov, bool forceLog)
        {
            // The same text is shown from every point of view; a null text, for example from an
            // old save without the key, shows as empty.
            return text ?? string.Empty;
        }

        public override string ToString()
        {
            return text ?? string.Empty;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref speakerId, "speakerId", -1);
            Scribe_Values.Look(ref listenerId, "listenerId", -1);
            Scribe_Values.Look(ref text, "text");
        }

        private static Pawn PawnById(int id)
        {
            return id < 0 ? null : RimRelationsUtility.AllSpawnedColonists().FirstOrDefault(pawn => pawn.thingIDNumber == id);
        }
    }
}
