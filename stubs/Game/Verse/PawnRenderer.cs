// Stand-in for the host game's PawnRenderer: how a pawn is drawn (here, which way it lies).
using System.Runtime.CompilerServices;

namespace Verse
{
    public partial class PawnRenderer
    {
        private Pawn pawn;
        public PawnRenderer(Pawn pawn) { this.pawn = pawn; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rot4 LayingFacing() => pawn.Rotation;
    }
}
