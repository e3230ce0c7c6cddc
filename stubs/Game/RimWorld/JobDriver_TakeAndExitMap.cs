// Stand-in for the host game's JobDriver_TakeAndExitMap: carry a thing off the map.
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class JobDriver_TakeAndExitMap : JobDriver
    {
        protected Thing Item => job.GetTarget(TargetIndex.A).Thing;
        public override bool TryMakePreToilReservations(bool errorOnFailed) => true;
        protected override IEnumerable<Toil> MakeNewToils() { yield break; }
    }
}
