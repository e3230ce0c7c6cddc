// Stand-in for the host game's JobGiver_WanderInGatheringArea: where a pawn at a gathering wanders to next.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class JobGiver_WanderInGatheringArea
    {
        /// <summary>The stand-in keeps the pawn where it stands.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IntVec3 GetExactWanderDest(Pawn pawn) => pawn.Position;
    }
}
