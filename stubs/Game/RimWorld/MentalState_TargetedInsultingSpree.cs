// Stand-in for the host game's insulting sprees (MentalState_InsultingSpree, MentalState_TargetedInsultingSpree).
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public abstract partial class MentalState_InsultingSpree : MentalState
    {
        public bool insultedTargetAtLeastOnce;
        public int lastInsultTicks = -999999;
        public Pawn target;
    }

    public partial class MentalState_TargetedInsultingSpree : MentalState_InsultingSpree
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PreStart() { base.PreStart(); }
    }
}
