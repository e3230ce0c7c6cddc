// Stand-in for the host game's JobDriver_SitFacingBuilding: one play toil, shaped by ModifyPlayToil, that runs until the job ends.
using System.Collections.Generic;
using Verse.AI;

namespace RimWorld
{
    public partial class JobDriver_SitFacingBuilding : JobDriver
    {
        protected override IEnumerable<Toil> MakeNewToils()
        {
            Toil play = new Toil { defaultCompleteMode = ToilCompleteMode.Never };
            ModifyPlayToil(play);
            yield return play;
        }

        protected virtual void ModifyPlayToil(Toil toil) { }
    }
}
