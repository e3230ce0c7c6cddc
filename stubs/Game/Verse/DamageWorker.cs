// Stand-in for the host game's damage (DamageDef, DamageWorker, DamageWorker_AddInjury): an injury of the damage's amount on the hit part.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Verse
{
    public partial class DamageDef : Def
    {
        public Type workerClass = typeof(DamageWorker);
        public HediffDef hediff;
        private DamageWorker workerInt;
        public DamageWorker Worker => workerInt ??= MakeWorker();
        private DamageWorker MakeWorker() { DamageWorker w = (DamageWorker)Activator.CreateInstance(workerClass); w.def = this; return w; }
    }

    public partial class DamageWorker
    {
        public DamageDef def;

        public partial class DamageResult
        {
            public List<Hediff> hediffs = new List<Hediff>();
            public float totalDamageDealt;
            public bool deflected;
            public bool deflectedByMetalArmor;
        }

        public virtual DamageResult Apply(DamageInfo dinfo, Thing victim) => new DamageResult();
    }

    public partial class DamageWorker_AddInjury : DamageWorker
    {
        /// <summary>
        /// Unlike RimWorld, there is no armor, deflection or random choice of part: the injury goes
        /// on the hit part or else the core part, with severity equal to the damage amount.
        /// </summary>
        public override DamageResult Apply(DamageInfo dinfo, Thing thing)
        {
            DamageResult result = new DamageResult();
            if (thing is Pawn pawn && !pawn.Dead) ApplyDamageToPart(dinfo, pawn, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyDamageToPart(DamageInfo dinfo, Pawn pawn, DamageResult result)
        {
            BodyPartRecord part = dinfo.HitPart ?? pawn.RaceProps?.body?.corePart;
            if (part == null || def.hediff == null) return;
            Hediff injury = HediffMaker.MakeHediff(def.hediff, pawn, part);
            injury.Severity = dinfo.Amount;
            result.hediffs.Add(injury);
            result.totalDamageDealt += dinfo.Amount;
            pawn.health.AddHediff(injury, part, dinfo, result);
        }
    }
}
