// Stand-in for the host game's Need_Rest: rest rises while resting.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class Need_Rest : Need
    {
        private float lastRestEffectiveness = 1f;
        public Need_Rest(Pawn pawn) : base(pawn) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TickResting(float restEffectiveness)
        {
            lastRestEffectiveness = restEffectiveness;
            CurLevel += 0.005714286f * restEffectiveness;
        }
    }
}
