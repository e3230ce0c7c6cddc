// Stand-in for the host game's LordUtility: the lord a pawn belongs to.
namespace Verse.AI.Group
{
    public static partial class LordUtility
    {
        public static Lord GetLord(this Pawn p) => p?.MapHeld?.lordManager?.LordOf(p);
    }
}
