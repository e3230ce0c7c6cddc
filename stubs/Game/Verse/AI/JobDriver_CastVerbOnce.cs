// Stand-in for the host game's JobDriver_CastVerbOnce: a pawn uses a verb on a target once.
using System.Collections.Generic;

namespace Verse.AI
{
    public partial class JobDriver_CastVerbOnce : JobDriver
    {
        public override bool TryMakePreToilReservations(bool errorOnFailed) => true;
        protected override IEnumerable<Toil> MakeNewToils() { yield break; }
    }
}
