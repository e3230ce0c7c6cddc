// Stand-in for the host game's needs (NeedDef, Need, Need_Mood).
using Verse.AI;
using System.Linq;
using System.Collections.Generic;
using System;
using Verse;

namespace RimWorld
{
    public partial class NeedDef : Def
    {
        public Type needClass;
    }

    public abstract partial class Need : IExposable
    {
        public NeedDef def;
        public Pawn pawn;
        protected float curLevelInt = 0.5f;
        public virtual float MaxLevel => 1f;
        public virtual float CurLevel { get => curLevelInt; set => curLevelInt = Math.Clamp(value, 0f, MaxLevel); }
        public float CurLevelPercentage { get => CurLevel / MaxLevel; set => CurLevel = value * MaxLevel; }
        protected Need() { }
        protected Need(Pawn pawn) { this.pawn = pawn; }
        public virtual void NeedInterval() { }
        public virtual void ExposeData() { Scribe_Values.Look(ref curLevelInt, "curLevel"); }
    }

    /// <summary>Mood: a base level of 0.5 plus the pawn's thoughts' mood offsets in hundredths.</summary>
    public partial class Need_Mood : Need
    {
        public float CurInstantLevel => CurLevel;
        public ThoughtHandler thoughts;
        public Need_Mood(Pawn pawn) : base(pawn) { thoughts = new ThoughtHandler(pawn); }
        /// <summary>
        /// The setter drops the value, and the level follows the thoughts at once; in the game,
        /// mood drifts toward the instant level over time.
        /// </summary>
        public override float CurLevel { get => Math.Clamp(0.5f + thoughts.TotalMoodOffset() / 100f, 0f, 1f); set { } }
    }

    public partial class Pawn_NeedsTracker
    {
        public Need_Rest rest;
        private List<Need> needs = new List<Need>();
        /// <summary>
        /// Only mood and rest are listed, so TryGetNeed never finds other needs such as joy.
        /// </summary>
        public List<Need> AllNeeds { get { needs.Clear(); if (mood != null) needs.Add(mood); if (rest != null) needs.Add(rest); return needs; } }
        public T TryGetNeed<T>() where T : Need => AllNeeds.OfType<T>().FirstOrDefault();
        public Need TryGetNeed(NeedDef def) => AllNeeds.FirstOrDefault(n => n.def == def);
        private bool ShouldHaveNeed(NeedDef nd) => true;
        public Need_Mood mood;
    }
}
