/*
 * Holds per-pair relationship state and its save format. BondKey names an unordered pair of pawns
 * by their sorted ids. BondProfile keeps seven scores, a short memory list and a tick, all read
 * and written through ExposeData. Each added memory passes through one private AddMemory, which
 * trims the list, raises resentment or admiration and then notifies the speech bridge; the
 * throttled variants refuse a repeat that comes too soon.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RimRelations
{
    /// <summary>
    /// Keys compare by value, so two separately built keys for the same pair are equal; the
    /// parameterless constructor is there for loading, where ExposeData fills in the ids.
    /// </summary>
    public class BondKey : IExposable
    {
        public int FirstPawnId;
        public int SecondPawnId;

        public BondKey()
        {
        }

        public BondKey(Pawn first, Pawn second)
        {
            var firstId = first.thingIDNumber;
            var secondId = second.thingIDNumber;
            // Sorting makes the key order-independent: pawns with ids 42 and 17 give First 17 and
            // Second 42 whichever pawn is passed first.
            if (firstId < secondId)
            {
                this.FirstPawnId = firstId;
                this.SecondPawnId = secondId;
            }
            else
            {
                this.FirstPawnId = secondId;
                this.SecondPawnId = firstId;
            }
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref this.FirstPawnId, "firstPawnId", 0);
            Scribe_Values.Look(ref this.SecondPawnId, "secondPawnId", 0);
        }

        public override bool Equals(object obj)
        {
            var other = obj as BondKey;
            return other != null && this.FirstPawnId == other.FirstPawnId && this.SecondPawnId == other.SecondPawnId;
        }

        public override int GetHashCode()
        {
            // The hash is order-sensitive, which still agrees with Equals because the ids are
            // stored already sorted.
            return (this.FirstPawnId * 397) ^ this.SecondPawnId;
        }
    }

    public class BondProfile : IExposable
    {
        public BondKey Key;
        public float PersonalOpinion;
        public float ProfessionalRespect;
        public float Trust;
        public float Rivalry;
        public float HiddenResentment;
        public float SecretAdmiration;
        public float Protection;
        public List<SocialMemoryEntry> Memories = new List<SocialMemoryEntry>();
        public int LastUpdatedTick;

        public BondProfile()
        {
        }

        public BondProfile(Pawn first, Pawn second)
        {
            this.Key = new BondKey(first, second);
        }

        public void ExposeData()
        {
            Scribe_Deep.Look(ref Key, "key");
            Scribe_Values.Look(ref PersonalOpinion, "personalOpinion");
            Scribe_Values.Look(ref ProfessionalRespect, "professionalRespect");
            Scribe_Values.Look(ref Trust, "trust");
            Scribe_Values.Look(ref Rivalry, "rivalry");
            Scribe_Values.Look(ref HiddenResentment, "hiddenResentment");
            Scribe_Values.Look(ref SecretAdmiration, "secretAdmiration");
            Scribe_Values.Look(ref Protection, "protection");
            Scribe_Collections.Look(ref Memories, "memories", LookMode.Deep);
            Scribe_Values.Look(ref LastUpdatedTick, "lastUpdatedTick");
            // A save without the list leaves Memories null after loading; recreating it here keeps
            // later Add calls from failing.
            if (Scribe.mode == LoadSaveMode.PostLoadInit && Memories == null)
            {
                Memories = new List<SocialMemoryEntry>();
            }
        }

        public void AddMemory(string label, float weight)
        {
            this.AddMemory(new SocialMemoryEntry(label, weight));
        }

        public void AddMemory(string label, float weight, Pawn actor, Pawn target)
        {
            this.AddMemory(new SocialMemoryEntry(label, weight, actor, target));
        }

        private void AddMemory(SocialMemoryEntry entry)
        {
            if (Memories == null)
            {
                Memories = new List<SocialMemoryEntry>();
            }

            Memories.Add(entry);
            // Caps history at six entries: adding a seventh removes index 0, the oldest.
            if (Memories.Count > 6)
            {
                Memories.RemoveAt(0);
            }

            // Negative weights add their magnitude to resentment and all others add to admiration,
            // both clamped to 0–100: weight -5 at resentment 98 gives 100. A weight of 0 takes the
            // admiration branch and changes nothing.
            if (entry.Weight < 0f)
            {
                this.HiddenResentment = Mathf.Clamp(this.HiddenResentment + Mathf.Abs(entry.Weight), 0f, 100f);
            }
            else
            {
                this.SecretAdmiration = Mathf.Clamp(this.SecretAdmiration + entry.Weight, 0f, 100f);
            }

            // Runs after the scores change, so the bridge sees the updated profile.
            RimRelationsSpeechBridge.NotifyMemory(this, entry);
        }

        public bool AddMemoryThrottled(string label, float weight, int minTicksBetween)
        {
            if (Memories == null)
            {
                Memories = new List<SocialMemoryEntry>();
            }

            var now = Find.TickManager == null ? 0 : Find.TickManager.TicksGame;
            var lastMatch = Memories.LastOrDefault(memory => memory.Label == label);
            // Only the newest matching entry still in the capped list counts: with minTicksBetween
            // 2500, a match at tick 10000 and now at 11000, 1000 < 2500, so nothing is added and
            // false is returned.
            if (lastMatch != null && now - lastMatch.Tick < minTicksBetween)
            {
                return false;
            }

            this.AddMemory(label, weight);
            return true;
        }

        public bool AddMemoryThrottled(string label, float weight, int minTicksBetween, Pawn actor, Pawn target)
        {
            if (Memories == null)
            {
                Memories = new List<SocialMemoryEntry>();
            }

            var now = Find.TickManager == null ? 0 : Find.TickManager.TicksGame;
            // A null actor or target is looked up as id -1, and a match needs the same actor and
            // target as well as the label, so the same label between other pawns is not throttled.
            var actorId = actor == null ? -1 : actor.thingIDNumber;
            var targetId = target == null ? -1 : target.thingIDNumber;
            var lastMatch = Memories.LastOrDefault(memory => memory.Label == label && memory.ActorPawnId == actorId && memory.TargetPawnId == targetId);
            if (lastMatch != null && now - lastMatch.Tick < minTicksBetween)
            {
                return false;
            }

            this.AddMemory(label, weight, actor, target);
            return true;
        }

        public string RecentMemorySummary
        {
            get
            {
                if (Memories == null || Memories.Count == 0)
                {
                    return "RR_None".Translate().ToString();
                }

                // Shows up to the three newest memories, oldest first; with two memories Skip(0)
                // keeps both.
                return string.Join("RR_MemorySeparator".Translate().ToString(), Memories.Skip(Mathf.Max(0, Memories.Count - 3)).Select(memory => RimRelationsText.MemoryLabel(memory.Label)).ToArray());
            }
        }

        public string LastMemoryLabel
        {
            get { return Memories == null || Memories.Count == 0 ? "RR_None".Translate().ToString() : RimRelationsText.MemoryLabel(Memories.Last().Label); }
        }

        public string SummaryLabel
        {
            get
            {
                var best = RimRelationsUtility.BestPatternFor(this);
                // With no matching pattern the bond reads as unsettled.
                return best == null ? "RR_UnsettledBond".Translate().ToString() : best.label.CapitalizeFirst();
            }
        }
    }
}
