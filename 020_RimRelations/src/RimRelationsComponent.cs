/*
 * Tracks a persistent bond profile for every pair of spawned colonists and drives periodic social
 * activity from those profiles. Each game tick may refresh all pair profiles on a settings-defined
 * interval, then try a rare sabotage event and a rare social moment, each on its own tick timer.
 * After every bond refresh it detects social circles of three or more pawns and announces a circle
 * only once it has been seen on two refreshes in a row. Profiles live in a saved list with a
 * lazily rebuilt dictionary keyed by the unordered pair of pawn ids, so lookups for (A, B) and (B,
 * A) return the same profile.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace RimRelations
{
    public class RimRelationsComponent : GameComponent
    {
        /// <summary>
        /// A pair qualifies for sabotage only with rivalry at or above this or hidden resentment at
        /// or above 30, and trust no higher than SabotageMaxTrust.
        /// </summary>
        private const float SabotageMinRivalry = 28f;
        private const int SocialEventIntervalTicks = 30000;
        private const float SocialEventChance = 0.12f;
        private const int SocialCircleNotificationCooldownTicks = 60000;
        /// <summary>
        /// Share of the smaller group's members that must also be in a stored group for the two to
        /// count as the same circle; a three-member group sharing two members gives 2/3 ≈ 0.667,
        /// which falls just short.
        /// </summary>
        private const float SocialCircleSimilarityThreshold = 0.67f;
        /// <summary>
        /// Upper bound on remembered circle keys; RegisterKnownSocialGroup drops the oldest entries
        /// beyond it.
        /// </summary>
        private const int MaxKnownSocialGroupKeys = 120;
        private const float SabotageMaxTrust = 0f;

        /// <summary>
        /// Cache over profiles, not saved; EnsureProfileLookup rebuilds it whenever it is null or
        /// its size no longer matches the list.
        /// </summary>
        private Dictionary<long, BondProfile> profileLookup;
        private int lastSabotageTick;
        private int lastSocialEventTick;

        private List<BondProfile> profiles = new List<BondProfile>();
        private List<string> knownSocialGroupKeys = new List<string>();
        private List<string> pendingSocialGroupKeys = new List<string>();
        /// <summary>
        /// Starts far in the past so the first circle notification is not held back by the
        /// cooldown.
        /// </summary>
        private int lastSocialCircleMessageTick = -999999;
        /// <summary>
        /// -1 means no refresh has run yet, which makes the next tick refresh immediately.
        /// </summary>
        private int lastBondUpdateTick = -1;

        public RimRelationsComponent(Game game)
        {
        }

        public override void ExposeData()
        {
            Scribe_Collections.Look(ref profiles, "profiles", LookMode.Deep);
            Scribe_Collections.Look(ref knownSocialGroupKeys, "knownSocialGroupKeys", LookMode.Value);
            Scribe_Collections.Look(ref pendingSocialGroupKeys, "pendingSocialGroupKeys", LookMode.Value);
            Scribe_Values.Look(ref lastSabotageTick, "lastSabotageTick", 0);
            Scribe_Values.Look(ref lastSocialEventTick, "lastSocialEventTick", 0);
            Scribe_Values.Look(ref lastSocialCircleMessageTick, "lastSocialCircleMessageTick", -999999);
            Scribe_Values.Look(ref lastBondUpdateTick, "lastBondUpdateTick", -1);

            // A missing or null list after load is replaced so later code can add to it without
            // null checks.
            if (Scribe.mode == LoadSaveMode.PostLoadInit && profiles == null)
            {
                profiles = new List<BondProfile>();
            }

            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                // Profiles without a key cannot be indexed or matched to pawns, so they are
                // dropped, and the lookup is cleared so it is rebuilt from the filtered list.
                profiles = profiles.Where(profile => profile != null && profile.Key != null).ToList();
                profileLookup = null;
            }

            if (Scribe.mode == LoadSaveMode.PostLoadInit && knownSocialGroupKeys == null)
            {
                knownSocialGroupKeys = new List<string>();
            }

            if (Scribe.mode == LoadSaveMode.PostLoadInit && pendingSocialGroupKeys == null)
            {
                pendingSocialGroupKeys = new List<string>();
            }
        }

        public override void GameComponentTick()
        {
            int ticks = Find.TickManager.TicksGame;
            // The full pair refresh runs on the first tick after load or creation and then
            // whenever the configured interval has passed since the last one.
            if (lastBondUpdateTick < 0 || ticks - lastBondUpdateTick >= RimRelationsSettingsUtility.Settings.UpdateIntervalTicks)
            {
                UpdateAllColonistBonds();
            }

            TryMicroSabotage();
            TrySocialMoment();
        }

        /// <summary>
        /// Returns the existing profile for the unordered pair or creates one, adding it to both
        /// the list and the lookup so the two stay the same size.
        /// </summary>
        public BondProfile GetOrCreate(Pawn first, Pawn second)
        {
            EnsureProfileLookup();
            long key = ProfileKey(first.thingIDNumber, second.thingIDNumber);
            profileLookup.TryGetValue(key, out BondProfile profile);
            if (profile == null)
            {
                profile = new BondProfile(first, second);
                profiles.Add(profile);
                profileLookup[key] = profile;
            }

            return profile;
        }

        /// <summary>
        /// Lookup only: unlike GetOrCreate it tolerates null pawns and never creates a profile.
        /// </summary>
        public BondProfile TryGet(Pawn first, Pawn second)
        {
            if (first == null || second == null)
            {
                return null;
            }

            EnsureProfileLookup();
            profileLookup.TryGetValue(ProfileKey(first.thingIDNumber, second.thingIDNumber), out BondProfile profile);
            return profile;
        }

        /// <summary>
        /// Linear scan of all profiles, matching the pawn's id on either side of the key.
        /// </summary>
        public IEnumerable<BondProfile> ProfilesFor(Pawn pawn)
        {
            int pawnId = pawn.thingIDNumber;
            return profiles.Where(profile =>
                profile.Key != null &&
                (profile.Key.FirstPawnId == pawnId || profile.Key.SecondPawnId == pawnId));
        }

        /// <summary>
        /// Keeps only profiles whose other pawn RimRelationsUtility.OtherPawn can still resolve.
        /// </summary>
        public IEnumerable<BondProfile> ActiveProfilesFor(Pawn pawn)
        {
            return ProfilesFor(pawn)
                .Where(profile => RimRelationsUtility.OtherPawn(profile, pawn) != null);
        }

        public SocialClimateReport ClimateFor(Pawn pawn)
        {
            List<BondProfile> active = ActiveProfilesFor(pawn).ToList();
            SocialClimateReport report = new SocialClimateReport();
            report.ProfileCount = active.Count;
            if (active.Count == 0)
            {
                return report;
            }

            // A bond counts as supportive when trust plus 35% of respect minus rivalry reaches 12,
            // e.g. trust 10, respect 20, rivalry 5 gives 10 + 7 − 5 = 12; a bond counts as tense
            // when rivalry exceeds trust by at least 12; one profile can satisfy neither test.
            report.SupportiveBonds = active.Count(profile => profile.Trust + profile.ProfessionalRespect * 0.35f - profile.Rivalry >= 12f);
            report.TenseBonds = active.Count(profile => profile.Rivalry - profile.Trust >= 12f);
            report.AverageTrust = active.Average(profile => profile.Trust);
            report.AverageRivalry = active.Average(profile => profile.Rivalry);
            return report;
        }

        /// <summary>
        /// Forces a refresh outside the normal interval, but only while no profiles exist yet.
        /// </summary>
        public void EnsureColonistBondsIndexed()
        {
            if (profiles.Count == 0)
            {
                UpdateAllColonistBonds();
            }
        }

        /// <summary>
        /// Visits each unordered pair of spawned colonists once, so n colonists give n(n−1)/2
        /// profiles, e.g. 5 colonists give 10.
        /// </summary>
        private void UpdateAllColonistBonds()
        {
            List<Pawn> colonists = RimRelationsUtility.AllSpawnedColonists().ToList();
            for (int i = 0; i < colonists.Count; i++)
            {
                for (int j = i + 1; j < colonists.Count; j++)
                {
                    BondProfile profile = GetOrCreate(colonists[i], colonists[j]);
                    RimRelationsUtility.UpdateProfile(profile, colonists[i], colonists[j]);
                }
            }

            lastBondUpdateTick = Find.TickManager.TicksGame;
            // Circle detection runs after the profiles are refreshed, presumably because
            // SocialGroups reads them.
            CheckSocialGroupChanges();
        }

        /// <summary>
        /// Two-stage detection: a new circle is first parked in pendingSocialGroupKeys, and only
        /// when it (or a similar one) is still pending on the next refresh is it announced and
        /// moved to knownSocialGroupKeys. Circles matching a known key exactly or by similarity are
        /// re-registered silently.
        /// </summary>
        private void CheckSocialGroupChanges()
        {
            if (knownSocialGroupKeys == null)
            {
                knownSocialGroupKeys = new List<string>();
            }
            if (pendingSocialGroupKeys == null)
            {
                pendingSocialGroupKeys = new List<string>();
            }

            List<List<Pawn>> groups = RimRelationsUtility.SocialGroups()
                .Where(group => group.Count >= 3)
                .ToList();

            HashSet<string> currentKeys = new HashSet<string>();
            int now = Find.TickManager != null ? Find.TickManager.TicksGame : 0;
            int shownThisUpdate = 0;
            const int maxMessagesPerUpdate = 1;

            foreach (List<Pawn> group in groups)
            {
                string key = SocialGroupKey(group);
                currentKeys.Add(key);

                bool isKnown = IsKnownOrSimilarSocialGroup(group, key);

                if (isKnown)
                {
                    RegisterKnownSocialGroup(key);
                    continue;
                }

                // First sighting of an unfamiliar circle: remember it as pending and wait for the
                // next refresh to confirm it.
                if (!pendingSocialGroupKeys.Contains(key) && !ContainsSimilarSocialGroup(pendingSocialGroupKeys, group, SocialCircleSimilarityThreshold))
                {
                    pendingSocialGroupKeys.Add(key);
                    continue;
                }

                // At most one notification per refresh and one per cooldown window; the circle is
                // registered as known even when the message is suppressed, so it is never
                // announced later.
                if (RimRelationsSettingsUtility.Settings.ShowSocialCircleNotifications &&
                    shownThisUpdate < maxMessagesPerUpdate &&
                    now - lastSocialCircleMessageTick >= SocialCircleNotificationCooldownTicks)
                {
                    Messages.Message(
                        "RR_MessageSocialCircleFormed".Translate(SocialGroupNames(group).NamedAs("PAWNS")),
                        MessageTypeDefOf.NeutralEvent,
                        true);
                    shownThisUpdate++;
                    lastSocialCircleMessageTick = now;
                }

                RegisterKnownSocialGroup(key);
            }

            // Pending keys survive only if a circle with exactly the same members exists in this
            // refresh, so a circle that dissolves or changes membership before confirmation starts
            // over.
            pendingSocialGroupKeys.RemoveAll(key => !currentKeys.Contains(key));
        }

        /// <summary>
        /// Ids are sorted as text, e.g. members 12, 5, 30 give "12:30:5", which makes the key
        /// independent of the order of the list.
        /// </summary>
        private string SocialGroupKey(List<Pawn> group)
        {
            return string.Join(":", group
                .Select(pawn => pawn.thingIDNumber.ToString())
                .OrderBy(id => id));
        }

        /// <summary>
        /// Lists at most four names and adds the translated ellipsis when more members exist.
        /// </summary>
        private string SocialGroupNames(List<Pawn> group)
        {
            string names = string.Join("RR_ListSeparator".Translate(), group.Select(pawn => pawn.LabelShortCap).Take(4));
            if (group.Count > 4)
            {
                names += "RR_Ellipsis".Translate();
            }

            return names;
        }

        private bool IsKnownOrSimilarSocialGroup(List<Pawn> group, string key)
        {
            return knownSocialGroupKeys.Contains(key) ||
                ContainsSimilarSocialGroup(knownSocialGroupKeys, group, SocialCircleSimilarityThreshold);
        }

        /// <summary>
        /// Similarity is measured against the smaller of the two groups: {1,2,3,4} against a stored
        /// {1,2,3,9,10} shares 3 of min size 4, giving 0.75 and a match. Stored keys that parse to
        /// fewer than three ids are skipped.
        /// </summary>
        private bool ContainsSimilarSocialGroup(List<string> keys, List<Pawn> group, float threshold)
        {
            if (keys == null || group == null || group.Count < 3)
            {
                return false;
            }

            HashSet<int> groupIds = SocialGroupIds(group);
            foreach (string key in keys)
            {
                HashSet<int> existingIds = SocialGroupIds(key);
                if (existingIds.Count < 3)
                {
                    continue;
                }

                int minSize = Mathf.Min(groupIds.Count, existingIds.Count);
                if (minSize <= 0)
                {
                    continue;
                }

                int shared = groupIds.Count(id => existingIds.Contains(id));
                if (shared / (float)minSize >= threshold)
                {
                    return true;
                }
            }

            return false;
        }

        private HashSet<int> SocialGroupIds(List<Pawn> group)
        {
            HashSet<int> ids = new HashSet<int>();
            foreach (Pawn pawn in group)
            {
                if (pawn != null)
                {
                    ids.Add(pawn.thingIDNumber);
                }
            }
            return ids;
        }

        /// <summary>
        /// Reverses SocialGroupKey; parts that do not parse as integers are ignored rather than
        /// failing.
        /// </summary>
        private HashSet<int> SocialGroupIds(string key)
        {
            HashSet<int> ids = new HashSet<int>();
            if (string.IsNullOrEmpty(key))
            {
                return ids;
            }

            string[] parts = key.Split(':');
            foreach (string part in parts)
            {
                if (int.TryParse(part, out int id))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }

        private void RegisterKnownSocialGroup(string key)
        {
            if (!knownSocialGroupKeys.Contains(key))
            {
                knownSocialGroupKeys.Add(key);
            }

            // Keys are appended at the end, so trimming from index 0 discards the oldest
            // registrations first.
            if (knownSocialGroupKeys.Count > MaxKnownSocialGroupKeys)
            {
                knownSocialGroupKeys.RemoveRange(0, knownSocialGroupKeys.Count - MaxKnownSocialGroupKeys);
            }
        }

        private void EnsureProfileLookup()
        {
            // A size check is the only staleness test, so profiles added to the list without going
            // through GetOrCreate are picked up on the next call.
            if (profileLookup != null && profileLookup.Count == profiles.Count)
            {
                return;
            }

            profileLookup = new Dictionary<long, BondProfile>();
            foreach (BondProfile profile in profiles)
            {
                if (profile != null && profile.Key != null)
                {
                    profileLookup[ProfileKey(profile.Key.FirstPawnId, profile.Key.SecondPawnId)] = profile;
                }
            }
        }

        /// <summary>
        /// Orders the ids so both argument orders give the same key, then packs the smaller into
        /// the high 32 bits and the larger into the low 32 bits. The uint cast keeps a negative id
        /// from sign-extending over the high half, e.g. ids 7 and 3 become (3 &lt;&lt; 32) ^ 7.
        /// </summary>
        private static long ProfileKey(int firstId, int secondId)
        {
            if (firstId > secondId)
            {
                int swap = firstId;
                firstId = secondId;
                secondId = swap;
            }

            return ((long)firstId << 32) ^ (uint)secondId;
        }

        private void TryMicroSabotage()
        {
            int now = Find.TickManager.TicksGame;
            RimRelationsSettings settings = RimRelationsSettingsUtility.Settings;
            // The timer is reset before the chance roll, so a failed roll still waits a full
            // interval.
            if (!settings.EnableSabotage || now - lastSabotageTick < settings.SabotageIntervalTicks)
            {
                return;
            }

            lastSabotageTick = now;
            if (!Rand.Chance(settings.SabotageChance))
            {
                return;
            }

            List<Pawn> candidates = RimRelationsUtility.AllSpawnedColonists().ToList();
            foreach (BondProfile profile in profiles.InRandomOrder())
            {
                // Skips pairs that are neither rivalrous enough nor resentful enough, and any pair
                // whose trust is above zero.
                if ((profile.Rivalry < SabotageMinRivalry && profile.HiddenResentment < 30f) || profile.Trust > SabotageMaxTrust)
                {
                    continue;
                }

                Pawn first = candidates.FirstOrDefault(pawn => pawn.thingIDNumber == profile.Key.FirstPawnId);
                Pawn second = candidates.FirstOrDefault(pawn => pawn.thingIDNumber == profile.Key.SecondPawnId);
                // The target is chosen at random from the pair, and the instigator is the other
                // pawn; if either pawn is not a spawned colonist its lookup is null and
                // CanDoMicroSabotage rejects the pair.
                Pawn target = Rand.Value < 0.5f ? first : second;
                Pawn instigator = ReferenceEquals(target, first) ? second : first;
                if (!CanDoMicroSabotage(instigator, target))
                {
                    continue;
                }

                // Prefers trash filth and falls back to dirt; if neither def exists no sabotage
                // happens.
                ThingDef filth = DefDatabase<ThingDef>.GetNamed("Filth_Trash", false) ?? DefDatabase<ThingDef>.GetNamed("Filth_Dirt", false);
                if (filth == null || !TryPlaceSabotageFilth(target, filth, out IntVec3 filthCell))
                {
                    continue;
                }

                profile.AddMemory("small sabotage", -8f);
                Messages.Message(
                    "RR_MessageSmallMess".Translate(instigator.LabelShortCap.NamedAs("INSTIGATOR"), target.LabelShortCap.NamedAs("TARGET")),
                    new TargetInfo(filthCell, target.Map),
                    MessageTypeDefOf.NeutralEvent,
                    true);
                // At most one sabotage per successful roll.
                return;
            }
        }

        private bool CanDoMicroSabotage(Pawn instigator, Pawn target)
        {
            // The instigator must be spawned, not dead or downed, not a colony prisoner, within 10
            // cells on the same map and able to reach the target; a downed target is still
            // allowed.
            if (instigator == null || target == null || ReferenceEquals(instigator, target) || instigator.Map == null || target.Map == null)
            {
                return false;
            }

            if (!instigator.Spawned || !target.Spawned || instigator.DeadOrDowned || target.Dead || instigator.Map != target.Map)
            {
                return false;
            }

            if (instigator.IsPrisonerOfColony || instigator.Position.DistanceTo(target.Position) > 10f)
            {
                return false;
            }

            return instigator.CanReach(target, PathEndMode.Touch, Danger.Some);
        }

        private bool TryPlaceSabotageFilth(Pawn target, ThingDef filth, out IntVec3 filthCell)
        {
            Map map = target.Map;
            // First tries a walkable cell within 6 cells where FilthMaker accepts the filth.
            if (CellFinder.TryRandomClosewalkCellNear(target.Position, map, 6, out filthCell,
                cell => FilthMaker.CanMakeFilth(cell, map, filth)))
            {
                return FilthMaker.TryMakeFilth(filthCell, map, filth);
            }

            // Fallback spawns the filth directly on any standable in-bounds cell nearby, bypassing
            // FilthMaker's check.
            if (CellFinder.TryRandomClosewalkCellNear(target.Position, map, 6, out filthCell,
                cell => cell.InBounds(map) && cell.Standable(map)))
            {
                GenSpawn.Spawn(ThingMaker.MakeThing(filth), filthCell, map);
                return true;
            }

            // The out value must be assigned on every path, so the failure case reports the
            // target's own cell.
            filthCell = target.Position;
            return false;
        }

        private void TrySocialMoment()
        {
            int now = Find.TickManager.TicksGame;
            // Fixed interval of 30000 ticks with a 12% roll; as with sabotage, the timer resets
            // even when the roll fails.
            if (now - lastSocialEventTick < SocialEventIntervalTicks)
            {
                return;
            }

            lastSocialEventTick = now;
            if (!Rand.Chance(SocialEventChance))
            {
                return;
            }

            List<Pawn> colonists = RimRelationsUtility.AllSpawnedColonists().ToList();
            // Takes the first eligible pair in random order: both pawns can participate, are on
            // the same map and are within 12 cells. Pairs that are neither supportive nor tense
            // enough are skipped and the search continues.
            foreach (BondProfile profile in profiles.InRandomOrder())
            {
                Pawn first = colonists.FirstOrDefault(pawn => pawn.thingIDNumber == profile.Key.FirstPawnId);
                Pawn second = colonists.FirstOrDefault(pawn => pawn.thingIDNumber == profile.Key.SecondPawnId);
                if (!CanParticipateInSocialMoment(first) || !CanParticipateInSocialMoment(second))
                {
                    continue;
                }

                if (second.Map != first.Map || first.Position.DistanceTo(second.Position) > 12f)
                {
                    continue;
                }

                if (RimRelationsUtility.IsSupportiveBond(profile))
                {
                    PositiveSocialMoment(first, second, profile);
                    return;
                }

                // Tension starts at 18 resentment or rivalry, below the sabotage thresholds of 28
                // and 30.
                if (profile.HiddenResentment >= 18f || profile.Rivalry >= 18f)
                {
                    TenseSocialMoment(first, second, profile);
                    return;
                }
            }
        }

        private void PositiveSocialMoment(Pawn first, Pawn second, BondProfile profile)
        {
            string reason = Rand.Value < 0.5f ? "shared a good talk" : "helped each other";
            // The memory is throttled with the circle-notification cooldown of 60000 ticks, so
            // repeats within that window may be held back by AddMemoryThrottled.
            profile.AddMemoryThrottled(reason, 0.6f, SocialCircleNotificationCooldownTicks);
            // Trust is capped at 60 here, so a pair already above 60 is pulled down to 60 by a
            // positive moment, e.g. 70 + 0.35 clamps to 60.
            profile.Trust = Mathf.Clamp(profile.Trust + 0.35f, -100f, 60f);
            profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration + 0.25f, 0f, 50f);
            profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment - 0.25f, 0f, 100f);

            if (RimRelationsSettingsUtility.Settings.ShowTalkNotifications)
            {
                Messages.Message(
                    "RR_MessageWarmTalk".Translate(first.LabelShortCap.NamedAs("FIRST"), second.LabelShortCap.NamedAs("SECOND")),
                    new TargetInfo(first.Position, first.Map),
                    MessageTypeDefOf.PositiveEvent,
                    true);
            }
        }

        private void TenseSocialMoment(Pawn first, Pawn second, BondProfile profile)
        {
            string reason = Rand.Value < 0.5f ? "cold exchange" : "small argument";
            profile.AddMemoryThrottled(reason, -0.6f, SocialCircleNotificationCooldownTicks);
            // Trust uses the same −100 to 60 range as the positive path, while resentment and
            // rivalry stay within 0 to 100.
            profile.Trust = Mathf.Clamp(profile.Trust - 0.3f, -100f, 60f);
            profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment + 0.35f, 0f, 100f);
            profile.Rivalry = Mathf.Clamp(profile.Rivalry + 0.25f, 0f, 100f);

            if (RimRelationsSettingsUtility.Settings.ShowTalkNotifications)
            {
                Messages.Message(
                    "RR_MessageTenseExchange".Translate(first.LabelShortCap.NamedAs("FIRST"), second.LabelShortCap.NamedAs("SECOND")),
                    new TargetInfo(first.Position, first.Map),
                    MessageTypeDefOf.NeutralEvent,
                    true);
            }
        }

        /// <summary>
        /// Alive, not downed, spawned on a map and not in a mental state.
        /// </summary>
        private static bool CanParticipateInSocialMoment(Pawn pawn)
        {
            return pawn != null &&
                pawn.Spawned &&
                pawn.Map != null &&
                !pawn.DeadOrDowned &&
                !pawn.InMentalState;
        }
    }
}
