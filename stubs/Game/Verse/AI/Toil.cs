// Stand-in for the host game's Toil: one step of a job driver, with its init and tick actions.
using Verse;
using RimWorld;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Verse.AI
{
    public enum ToilCompleteMode { Undefined, Instant, PatherArrival, Delay, FinishedBusy, Never }

    public partial class Toil : IJobEndable
    {
        public string debugName;
        public bool atomicWithPrevious;
        public System.Func<RimWorld.SkillDef> activeSkill;
        public List<System.Func<JobCondition>> endConditions = new List<System.Func<JobCondition>>();
        public List<System.Action> preTickActions = new List<System.Action>();
        public List<System.Action> finishActions = new List<System.Action>();
        public Pawn GetActor() => actor;
        public void AddEndCondition(System.Func<JobCondition> newEndCondition) => endConditions.Add(newEndCondition);
        public void AddPreTickAction(System.Action newAct) => preTickActions.Add(newAct);
        public void AddFinishAction(System.Action newAct) => finishActions.Add(newAct);
        public Toil FailOn(System.Func<bool> condition) { AddEndCondition(() => condition() ? JobCondition.Incompletable : JobCondition.Ongoing); return this; }
        /// <summary>
        /// The sound and progress bar helpers return the toil unchanged here, while the game's
        /// versions attach sounds or a progress bar to the toil.
        /// </summary>
        public Toil PlaySoundAtStart(SoundDef sound) => this;
        public Toil PlaySustainerOrSound(SoundDef so, float volume = 1f) => this;
        public Toil PlaySustainerOrSound(System.Func<SoundDef> soundDefGetter, float volume = 1f) => this;
        public Toil WithProgressBarToilDelay(TargetIndex ind, bool interpolateBetweenActorAndTarget = false, float offsetZ = -0.5f) => this;
        public Toil WithProgressBarToilDelay(TargetIndex ind, int toilDuration, bool interpolateBetweenActorAndTarget = false, float offsetZ = -0.5f) => this;
        public Pawn actor;
        public Action initAction;
        public Action tickAction;
        public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
        public int defaultDuration;
    }
}
