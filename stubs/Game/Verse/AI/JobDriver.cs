// Stand-in for the host game's JobDriver: builds its toils from MakeNewToils when the job starts, then runs them in order.
using Verse;
using RimWorld;
using System.Collections.Generic;
using System.Linq;

namespace Verse.AI
{
    public abstract partial class JobDriver : IJobEndable
    {
        public bool asleep;
        public Thing TargetThingA => job.targetA.Thing;
        public Thing TargetThingB => job.targetB.Thing;
        public LocalTargetInfo TargetB => job.targetB;
        public IntVec3 TargetLocA => job.targetA.Cell;
        public Map Map => pawn.Map;
        protected readonly List<System.Func<JobCondition>> endConditions = new List<System.Func<JobCondition>>();
        protected readonly List<System.Action> finishActions = new List<System.Action>();
        public void AddEndCondition(System.Func<JobCondition> newEndCondition) => endConditions.Add(newEndCondition);
        public void AddFinishAction(System.Action newAct) => finishActions.Add(newAct);
        /// <summary>
        /// Finish actions run here, before the tracker call, while RimWorld runs them later, when
        /// the job tracker cleans up the driver.
        /// </summary>
        public void EndJobWith(JobCondition condition) { if (ended) return; ended = true; foreach (System.Action a in finishActions) a(); pawn.jobs.EndCurrentJob(condition); }
        public void JumpToToil(Toil to) { curToilIndex = toils.IndexOf(to) - 1; if (!readying) ReadyForNextToil(); }
        public Pawn pawn;
        public Job job;
        protected List<Toil> toils = new List<Toil>();
        private int curToilIndex = -1;
        private int ticksLeftThisToil;
        public bool ended;
        public Pawn GetActor() => pawn;
        public LocalTargetInfo TargetA => job.targetA;
        public Toil CurToil => curToilIndex >= 0 && curToilIndex < toils.Count ? toils[curToilIndex] : null;

        protected abstract IEnumerable<Toil> MakeNewToils();
        /// <summary>
        /// Returns true by default here, while RimWorld makes every driver define it.
        /// </summary>
        public virtual bool TryMakePreToilReservations(bool errorOnFailed) => true;
        public virtual string GetReport() => job?.def?.reportString ?? "";
        public virtual void Notify_Starting() { }
        public virtual void Notify_DamageTaken(DamageInfo dinfo) { }
        public virtual bool PlayerInterruptable => true;
        public virtual void ExposeData() { }

        /// <summary>The host's start of the driver: collects the toils and begins the first.</summary>
        public void SetupToils()
        {
            toils = MakeNewToils().ToList();
            foreach (Toil t in toils) t.actor = pawn;
            ReadyForNextToil();
        }

        private bool readying;
        public void ReadyForNextToil()
        {
            readying = true;
            try
            {
                while (!ended)
                {
                    curToilIndex++;
                    Toil t = CurToil;
                    // Running past the last toil only sets ended here, with no finish actions and
                    // no job-tracker call, while RimWorld ends the job as Succeeded.
                    if (t == null) { ended = true; return; }
                    if (CheckEndConditions(t)) return;
                    t.initAction?.Invoke();
                    if (ended) return;
                    ticksLeftThisToil = t.defaultDuration;
                    if (t.defaultCompleteMode != ToilCompleteMode.Instant) return;
                }
            }
            finally { readying = false; }
        }

        /// <summary>Ends the job when an end condition of the driver or of the toil is no longer ongoing.</summary>
        private bool CheckEndConditions(Toil t)
        {
            foreach (System.Func<JobCondition> c in endConditions.Concat(t?.endConditions ?? new List<System.Func<JobCondition>>()).ToList())
            {
                JobCondition cond = c();
                if (cond != JobCondition.Ongoing) { EndJobWith(cond); return true; }
            }
            return false;
        }

        public virtual void Notify_PatherArrived() { if (CurToil?.defaultCompleteMode == ToilCompleteMode.PatherArrival) ReadyForNextToil(); }

        public void DriverTick()
        {
            Toil t = CurToil;
            if (t == null || ended) return;
            foreach (System.Action a in t.preTickActions.ToList()) a();
            if (ended || CheckEndConditions(t)) return;
            t.tickAction?.Invoke();
            if (t.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeftThisToil <= 0) ReadyForNextToil();
        }
    }
}
