// Stand-in for the host game's Pawn_HealthTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public partial class Pawn_HealthTracker : IExposable
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DropBloodFilth() { if (pawn.Spawned) FilthMaker.TryMakeFilth(pawn.Position, pawn.Map, DefDatabase<ThingDef>.GetNamed("Filth_Blood")); }
        public bool forceDowned;
        /// <summary>
        /// Fixed at 150 here, whereas RimWorld scales it by the pawn's health scale.
        /// </summary>
        public float LethalDamageThreshold => 150f;
        public Pawn pawn;
        public Pawn_HealthTracker() { }
        public HediffSet hediffSet;
        public Pawn_HealthTracker(Pawn pawn) : this() { this.pawn = pawn; hediffSet = new HediffSet(pawn); capacities = new PawnCapacitiesHandler(pawn); }
        public PawnCapacitiesHandler capacities;
        private bool dead;
        public bool Dead => dead;
        public bool Downed { get; set; }
        public void SetDead() { dead = true; }

        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
        {
            Hediff h = HediffMaker.MakeHediff(def, pawn, part);
            AddHediff(h, part, dinfo, result);
            return h;
        }

        /// <summary>Adds the hediff to the set, runs its PostAdd, then checks whether the pawn should die.</summary>
        public void AddHediff(Hediff hediff, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
        {
            if (part != null) hediff.Part = part;
            hediff.pawn = pawn;
            hediffSet.hediffs.Add(hediff);
            hediff.PostAdd(dinfo);
            CheckForStateChange(dinfo, hediff);
        }

        public void RemoveHediff(Hediff hediff)
        {
            if (!hediffSet.hediffs.Remove(hediff)) return;
            hediff.PostRemoved();
        }

        /// <summary>The first lethal capacity the pawn is no longer capable of, or null.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PawnCapacityDef ShouldBeDeadFromRequiredCapacity()
        {
            // Only lethalFlesh is checked, for any race; RimWorld checks lethalMechanoids instead
            // for mechanoids.
            foreach (PawnCapacityDef def in DefDatabase<PawnCapacityDef>.AllDefs)
                if (def.lethalFlesh && pawn.RaceProps != null && !capacities.CapableOf(def)) return def;
            return null;
        }

        public void CheckForStateChange(DamageInfo? dinfo, Hediff hediff)
        {
            // Only death is checked; RimWorld's version also moves pawns into and out of the
            // downed state.
            if (!Dead && ShouldBeDeadFromRequiredCapacity() != null) pawn.Kill(dinfo, hediff);
        }

        /// <summary>Ticks every hediff still on the pawn.</summary>
        public void HealthTick()
        {
            if (Dead) return;
            foreach (Hediff h in hediffSet.hediffs.ToList())
            {
                if (!hediffSet.hediffs.Contains(h)) continue;
                h.Tick();
                h.PostTick();
            }
        }
        public virtual void ExposeData() { }
    }
}
