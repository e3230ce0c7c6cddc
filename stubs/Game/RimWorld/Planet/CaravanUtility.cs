// Stand-in for the host game's CaravanUtility: no pawn travels in a caravan in the stand-in.
using Verse;

namespace RimWorld.Planet
{
    public static partial class CaravanUtility
    {
        public static bool IsCaravanMember(this Pawn pawn) => false;
    }
}
