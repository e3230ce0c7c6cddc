// Stand-in for the host game's plain movement job drivers (JobDriver_Goto, JobDriver_Follow, JobDriver_AttackMelee): the pawn steps onto its target.
using System.Collections.Generic;

namespace Verse.AI
{
    public partial class JobDriver_Goto : JobDriver
    {
        protected override IEnumerable<Toil> MakeNewToils() { yield return new Toil { initAction = () => pawn.Position = job.targetA.Cell }; }
    }

    public partial class JobDriver_Follow : JobDriver
    {
        protected override IEnumerable<Toil> MakeNewToils() { yield return new Toil { initAction = () => pawn.Position = job.targetA.Cell }; }
    }

    public partial class JobDriver_AttackMelee : JobDriver
    {
        protected override IEnumerable<Toil> MakeNewToils() { yield return new Toil { initAction = () => pawn.Position = job.targetA.Cell }; }
    }
}
