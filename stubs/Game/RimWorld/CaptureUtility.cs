// Stand-in for the host game's CaptureUtility: whether an arrested pawn gives in; in the stand-in the arrestee always does.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public static partial class CaptureUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckAcceptArrest(Pawn arrester, Pawn arrestee) => arrester != null && arrestee != null;
    }
}
