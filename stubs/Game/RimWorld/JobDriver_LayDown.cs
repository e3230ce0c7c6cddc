// Stand-in for the host game's JobDriver_LayDown: a pawn lies down in a bed or on the ground.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class JobDriver_LayDown : JobDriver
    {
        public override bool TryMakePreToilReservations(bool errorOnFailed) => true;
        protected override IEnumerable<Toil> MakeNewToils() { yield break; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetReport() => "LayDown";
    }
}
