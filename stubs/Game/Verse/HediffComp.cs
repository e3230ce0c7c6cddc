// Stand-in for the host game's hediff comps (HediffCompProperties, HediffComp, HediffWithComps), HediffMaker and the plain injury/missing-part hediffs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class HediffCompProperties
    {
        public Type compClass = typeof(HediffComp);
    }

    public partial class HediffComp
    {
        public HediffWithComps parent;
        public HediffCompProperties props;
        public Pawn Pawn => parent?.pawn;
        public HediffDef Def => parent?.def;
        public virtual void CompPostPostAdd(DamageInfo? dinfo) { }
        public virtual void CompPostTick(ref float severityAdjustment) { }
        public virtual void CompExposeData() { }
    }

    /// <summary>A hediff whose comps are made from its def's comps list.</summary>
    public partial class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();
        public override void PostMake()
        {
            base.PostMake();
            comps = new List<HediffComp>();
            if (def?.comps == null) return;
            foreach (HediffCompProperties p in def.comps)
            {
                HediffComp c = (HediffComp)Activator.CreateInstance(p.compClass);
                c.props = p;
                c.parent = this;
                comps.Add(c);
            }
        }
        public override void PostAdd(DamageInfo? dinfo)
        {
            base.PostAdd(dinfo);
            foreach (HediffComp c in comps.ToList()) c.CompPostPostAdd(dinfo);
        }
        public override void PostTick()
        {
            base.PostTick();
            float severityAdjustment = 0f;
            foreach (HediffComp c in comps.ToList()) c.CompPostTick(ref severityAdjustment);
            if (severityAdjustment != 0f) Severity += severityAdjustment;
        }
        public override void ExposeData()
        {
            base.ExposeData();
            foreach (HediffComp c in comps) c.CompExposeData();
        }
    }

    /// <summary>Damage on a body part: its severity is the hit points lost.</summary>
    public partial class Hediff_Injury : HediffWithComps { }

    /// <summary>A body part (and all parts below it) that is gone.</summary>
    public partial class Hediff_MissingPart : HediffWithComps { }

    public static partial class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord partRecord = null)
        {
            Hediff h = (Hediff)Activator.CreateInstance(def.hediffClass);
            h.def = def;
            h.pawn = pawn;
            h.Part = partRecord;
            h.Severity = def.initialSeverity;
            h.PostMake();
            return h;
        }
    }
}
