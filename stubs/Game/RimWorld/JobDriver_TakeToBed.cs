// Stand-in for the host game's JobDriver_TakeToBed: its toils are the host's business; the stand-in has none.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class JobDriver_TakeToBed : JobDriver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IEnumerable<Toil> MakeNewToils() { yield break; }
        protected Pawn Takee => (Pawn)job.GetTarget(TargetIndex.A).Thing;
        /// <summary>A taken pawn of another faction becomes the colony's prisoner.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CheckMakeTakeePrisoner()
        {
            if (Takee.guest != null && Takee.Faction != Faction.OfPlayer) Takee.guest.SetGuestStatus(Faction.OfPlayer, GuestStatus.Prisoner);
        }
    }
}
