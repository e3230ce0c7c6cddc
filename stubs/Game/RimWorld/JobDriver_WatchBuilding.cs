// Stand-in for the host game's JobDriver_WatchBuilding: one toil that runs the watch tick until the job ends.
using System.Collections.Generic;
using Verse.AI;

namespace RimWorld
{
    public partial class JobDriver_WatchBuilding : JobDriver
    {
        protected override IEnumerable<Toil> MakeNewToils()
        {
            Toil watch = new Toil { defaultCompleteMode = ToilCompleteMode.Never };
            watch.tickAction = WatchTickAction;
            yield return watch;
        }

        protected virtual void WatchTickAction() { }
    }
}
