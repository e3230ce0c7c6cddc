// Stand-in for the work-priorities mod's pawn data: its passion factor table used to rank work.
using System.Runtime.CompilerServices;
using RimWorld;

namespace AutoPriorities
{
    public class PawnsData
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float PassionFactor(Passion passion)
        {
            switch (passion)
            {
                case Passion.Minor: return 1.5f;
                case Passion.Major: return 2f;
                default: return 1f;
            }
        }
    }
}
