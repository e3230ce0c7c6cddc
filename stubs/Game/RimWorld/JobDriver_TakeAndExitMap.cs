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
        /// <summary>Goes to the thing (target A), picks it up, walks to the exit cell (target B) and leaves the map.</summary>
        protected override IEnumerable<Toil> MakeNewToils()
        {
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.ClosestTouch);
            yield return Toils_Haul.StartCarryThing(TargetIndex.A);
            yield return Toils_Goto.GotoCell(TargetIndex.B, PathEndMode.OnCell);
            Toil exit = ToilMaker.MakeToil("ExitMap");
            exit.initAction = () => pawn.ExitMap(true, CellRect.WholeMap(Map).GetClosestEdge(pawn.Position));
            yield return exit;
        }
    }
}
