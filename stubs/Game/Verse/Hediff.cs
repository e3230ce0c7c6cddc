// Stand-in for the host game's hediffs (Hediff, HediffDef): only the members the parts call.
using System;
using System.Collections.Generic;

namespace Verse
{
    public partial class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
    }

    public partial class Hediff : IExposable, ILoadReferenceable
    {
        private static int nextId;
        public HediffDef def;
        public Pawn pawn;
        public int loadID = nextId++;
        public int ageTicks;
        protected float severityInt;
        public virtual float Severity { get => severityInt; set => severityInt = value; }
        public virtual string Label => def?.label;
        public virtual string LabelCap => Label.CapitalizeFirst();
        public virtual void PostMake() { }
        public virtual void PostAdd(DamageInfo? dinfo) { }
        public virtual void PostRemoved() { }
        public virtual void Tick() { ageTicks++; }
        public virtual void PostTick() { }
        public virtual void ExposeData() { Scribe_Defs.Look(ref def, "def"); Scribe_Values.Look(ref severityInt, "severity"); }
        public string GetUniqueLoadID() => "Hediff_" + loadID;
    }

    public struct DamageInfo { }
}
