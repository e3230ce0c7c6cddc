// Stand-in for the host game's thoughts (ThoughtDef, ThoughtStage, Thought, Thought_Memory, ThoughtHandler, MemoryThoughtHandler).
using Verse.AI;
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class ThoughtDef : Def
    {
        public List<TraitDef> requiredTraits;
        public List<TraitRequirement> nullifyingTraitDegrees;
        public ExpectationDef minExpectation;
        public DevelopmentalStage developmentalStageFilter = DevelopmentalStage.Baby | DevelopmentalStage.Child | DevelopmentalStage.Adult;
        public bool showBubble;
        public int stackLimitForSameOtherPawn = -1;
        public float stackedEffectMultiplier = 0.75f;
        public bool validWhileDespawned;
        public string icon;
        public Type thoughtClass = typeof(Thought_Memory);
        public List<TraitDef> nullifyingTraits;
        public List<ThoughtStage> stages = new List<ThoughtStage>();
        public int stackLimit = 1;
        public float durationDays;
        public int DurationTicks => (int)(durationDays * GenDate.TicksPerDay);
        public Type workerClass;
        private ThoughtWorker workerInt;
        public ThoughtWorker Worker
        {
            get
            {
                if (workerInt == null && workerClass != null) { workerInt = (ThoughtWorker)Activator.CreateInstance(workerClass); workerInt.def = this; }
                return workerInt;
            }
        }
    }

    public partial class ThoughtStage
    {
        public string label;
        public string description;
        public float baseMoodEffect;
        public float baseOpinionOffset;
    }

    public abstract partial class Thought : IExposable
    {
        public Pawn pawn;
        public ThoughtDef def;
        public virtual int CurStageIndex => 0;
        public ThoughtStage CurStage => def.stages.Count == 0 ? null : def.stages[Math.Min(CurStageIndex, def.stages.Count - 1)];
        public virtual string LabelCap => (CurStage?.label ?? def.label).CapitalizeFirst();
        public virtual float MoodOffset() => CurStage?.baseMoodEffect ?? 0f;
        public virtual bool GroupsWith(Thought other) => def == other.def;
        public virtual void ExposeData() { Scribe_Defs.Look(ref def, "def"); }
    }

    public partial class Thought_Memory : Thought
    {
        /// <summary>
        /// Never advances here, so memories never expire; the game discards them once past the
        /// def's duration.
        /// </summary>
        public int age;
        public Pawn otherPawn;
        public float moodPowerFactor = 1f;
        public override float MoodOffset() => base.MoodOffset() * moodPowerFactor;
        public override bool GroupsWith(Thought other) => base.GroupsWith(other) && (other as Thought_Memory)?.otherPawn == otherPawn;
    }

    public static class ThoughtMaker
    {
        public static Thought_Memory MakeThought(ThoughtDef def) => MakeThought(def, null);
        /// <summary>
        /// Ignores forcedStage here; the game sets it on the new memory and initialises it.
        /// </summary>
        public static Thought_Memory MakeThought(ThoughtDef def, int? forcedStage)
        {
            Thought_Memory t = (Thought_Memory)Activator.CreateInstance(def.thoughtClass);
            t.def = def;
            if (t is Thought_MemorySocial s) s.opinionOffset = s.CurStage?.baseOpinionOffset ?? 0f;
            return t;
        }
    }

    public partial class MemoryThoughtHandler
    {
        public void RemoveMemory(Thought_Memory th) => memories.Remove(th);
        public Pawn pawn;
        private readonly List<Thought_Memory> memories = new List<Thought_Memory>();
        public List<Thought_Memory> Memories => memories;
        public MemoryThoughtHandler(Pawn pawn) { this.pawn = pawn; }
        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null) { Thought_Memory t = ThoughtMaker.MakeThought(def); t.otherPawn = otherPawn; TryGainMemory(t, otherPawn); }
        /// <summary>
        /// Skips the game's checks for nullifying traits, memory merging and
        /// stackLimitForSameOtherPawn; it only drops the oldest grouped memory.
        /// </summary>
        public void TryGainMemory(Thought_Memory newThought, Pawn otherPawn = null)
        {
            newThought.pawn = pawn;
            newThought.otherPawn = otherPawn;
            List<Thought_Memory> same = memories.Where(m => m.GroupsWith(newThought)).ToList();
            if (same.Count >= newThought.def.stackLimit) memories.Remove(same.OrderByDescending(m => m.age).First());
            memories.Add(newThought);
        }
        public void RemoveMemoriesOfDef(ThoughtDef def) => memories.RemoveAll(m => m.def == def);
        public Thought_Memory GetFirstMemoryOfDef(ThoughtDef def) => memories.FirstOrDefault(m => m.def == def);
        public int NumMemoriesOfDef(ThoughtDef def) => memories.Count(m => m.def == def);
    }

    /// <summary>A pawn's mood thoughts: its memories, grouped by def (and other pawn) for the mood sum.</summary>
    public partial class ThoughtHandler
    {
        public Pawn pawn;
        public MemoryThoughtHandler memories;
        public ThoughtHandler(Pawn pawn) { this.pawn = pawn; memories = new MemoryThoughtHandler(pawn); }
        /// <summary>
        /// Only memories here; the game also includes situational thoughts.
        /// </summary>
        public IEnumerable<Thought> AllMoodThoughts => memories.Memories;
        public void GetAllMoodThoughts(List<Thought> outThoughts) { outThoughts.Clear(); outThoughts.AddRange(AllMoodThoughts); }
        public void GetDistinctMoodThoughtGroups(List<Thought> outThoughts)
        {
            outThoughts.Clear();
            foreach (Thought t in AllMoodThoughts) if (!outThoughts.Any(o => o.GroupsWith(t))) outThoughts.Add(t);
        }
        /// <summary>
        /// Sums offsets in full; the game damps each further stacked thought by
        /// stackedEffectMultiplier.
        /// </summary>
        public float MoodOffsetOfGroup(Thought group) => AllMoodThoughts.Where(t => t.GroupsWith(group)).Sum(t => t.MoodOffset());
        public float TotalMoodOffset() { List<Thought> g = new List<Thought>(); GetDistinctMoodThoughtGroups(g); return g.Sum(MoodOffsetOfGroup); }
    }
}
