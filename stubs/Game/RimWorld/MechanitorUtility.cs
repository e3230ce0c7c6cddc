// Stand-in for the host game's mechanitor helper (MechanitorUtility).
using Verse;

namespace RimWorld
{
    public static partial class MechanitorUtility
    {
        public static bool IsMechanitor(Pawn pawn) => false;
    }
}
