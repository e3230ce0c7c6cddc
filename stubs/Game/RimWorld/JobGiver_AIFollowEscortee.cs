// Stand-in for the host game's JobGiver_AIFollowEscortee: an escort keeps near the pawn its duty names.
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class JobGiver_AIFollowEscortee : JobGiver_AIFollowPawn
    {
        protected override Pawn GetFollowee(Pawn pawn) => pawn.mindState?.duty?.focus.Thing as Pawn;
        protected override float GetRadius(Pawn pawn) => pawn.mindState?.duty?.radius ?? 5f;
    }
}
