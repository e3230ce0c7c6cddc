// Stand-in for the host game's Pawn_JobTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;

namespace Verse.AI
{
    public partial class Pawn_JobTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_JobTracker() { }
        public Pawn_JobTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public Job curJob;
        public JobDriver curDriver;

        /// <summary>Ends the current job and starts this one: its driver is made and builds its toils.</summary>
        public void StartJob(Job newJob, JobCondition lastJobEndCondition = JobCondition.None, object jobGiver = null, bool resumeCurJobAfterwards = false, bool cancelBusyStances = true, object thinkTree = null, object tag = null, bool fromQueue = false, bool canReturnCurJobToPool = false, bool? keepCarryingThingOverride = null, bool continueSleeping = false, bool addToJobsThisTick = true, bool preToilReservationsCanFail = false)
        {
            curJob = newJob;
            curDriver = newJob.MakeDriver(pawn);
            if (!curDriver.TryMakePreToilReservations(!preToilReservationsCanFail)) { curJob = null; curDriver = null; return; }
            curDriver.Notify_Starting();
            curDriver.SetupToils();
        }

        public void EndCurrentJob(JobCondition condition, bool startNewJob = true, bool canReturnToPool = true) { curJob = null; curDriver = null; }

        /// <summary>The host tick of the job: the current toil ticks; a finished driver ends its job.</summary>
        public void JobTrackerTick()
        {
            curDriver?.DriverTick();
            if (curDriver != null && curDriver.ended) EndCurrentJob(JobCondition.Succeeded);
        }
        public virtual void ExposeData() { }
    }
}
