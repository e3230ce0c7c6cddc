// Stand-in for the host game's ForbidUtility: nothing on the stand-in map is forbidden.
using Verse;

namespace RimWorld
{
    public static partial class ForbidUtility
    {
        public static bool IsForbidden(this Thing t, Pawn pawn) => false;
    }
}
