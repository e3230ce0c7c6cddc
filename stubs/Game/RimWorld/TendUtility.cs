// Stand-in for the host game's TendUtility: a doctor tends a patient.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public static partial class TendUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DoTend(Pawn doctor, Pawn patient) { }
    }
}
