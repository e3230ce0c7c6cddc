// Stand-in for the Intimacy mod's SexUtilities: the step that gives two lovers their thoughts after lovin'.
using System.Runtime.CompilerServices;
using Verse;

namespace LoveyDoveySexWithEuterpe
{
    public static class SexUtilities
    {
        /// <summary>The stand-in gives no thoughts of its own; a patch on it sees who was together.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyLovinThoughts(Pawn pawn, Pawn partner) { }
    }
}
