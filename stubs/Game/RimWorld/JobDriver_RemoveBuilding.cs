// Stand-in for the host game's JobDriver_RemoveBuilding: the base of deconstructing and uninstalling.
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public abstract partial class JobDriver_RemoveBuilding : JobDriver
    {
        protected Thing Target => job.targetA.Thing;
        protected Building Building => (Building)Target;
        protected abstract DesignationDef Designation { get; }
        protected abstract float TotalNeededWork { get; }
        protected virtual void FinishedRemoving() { }
        protected virtual void TickAction() { }
        public override bool TryMakePreToilReservations(bool errorOnFailed) => true;
        /// <summary>One toil: TickAction and one unit of work a tick until TotalNeededWork is done, then FinishedRemoving.</summary>
        protected override IEnumerable<Toil> MakeNewToils()
        {
            float workLeft = 0f;
            Toil doWork = new Toil { defaultCompleteMode = ToilCompleteMode.Never };
            doWork.initAction = () => workLeft = TotalNeededWork;
            doWork.tickAction = () =>
            {
                TickAction();
                if ((workLeft -= 1f) > 0f) return;
                FinishedRemoving();
                ReadyForNextToil();
            };
            yield return doWork;
        }
    }
}
