// Stand-in for the host game's Ability: a pawn's ability with its verb, cooldown and charges; a queued cast stores its target.
using System;
using Verse;

namespace RimWorld
{
    public partial class Ability
    {
        public Pawn pawn;
        public AbilityDef def;
        public Verb verb;
        public int RemainingCharges;
        private int cooldownEndTick;
        /// <summary>The targets of the cast queued last.</summary>
        public LocalTargetInfo queuedTarget = LocalTargetInfo.Invalid;
        public GlobalTargetInfo queuedGlobalTarget;

        public Ability(Pawn pawn, AbilityDef def)
        {
            this.pawn = pawn;
            this.def = def;
            RemainingCharges = def.charges;
            verb = new Verb { caster = pawn, verbProps = def.verbProperties ?? new VerbProperties { targetable = def.targetRequired } };
        }

        public int CooldownTicksRemaining => Math.Max(0, cooldownEndTick - GenTicks.TicksGame);
        public void StartCooldown(int ticks) => cooldownEndTick = GenTicks.TicksGame + ticks;
        public string GizmoExtraLabel => def.charges > 0 ? $"{RemainingCharges} / {def.charges}" : null;

        public virtual bool GizmoDisabled(out string reason)
        {
            reason = null;
            if (CooldownTicksRemaining > 0) reason = "AbilityOnCooldown".Translate(CooldownTicksRemaining.ToStringTicksToPeriod());
            else if (def.charges > 0 && RemainingCharges <= 0) reason = "AbilityNoCharges".Translate();
            return reason != null;
        }

        public bool ValidateGlobalTarget(GlobalTargetInfo target) => target.Thing != null;
        public string WorldMapExtraLabel(GlobalTargetInfo target) => null;
        /// <summary>
        /// Both QueueCastingJob overloads only store the target in this stub, while the host game's
        /// ability gives the pawn a job that casts it.
        /// </summary>
        public void QueueCastingJob(LocalTargetInfo target, LocalTargetInfo destination) => queuedTarget = target;
        public void QueueCastingJob(GlobalTargetInfo target) => queuedGlobalTarget = target;
        public virtual void OnGizmoUpdate() { }
    }
}
