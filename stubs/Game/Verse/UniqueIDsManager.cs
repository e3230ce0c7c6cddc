// Stand-in for the host game's UniqueIDsManager: hands out ids for new things.
namespace Verse
{
    public partial class UniqueIDsManager
    {
        public int GetNextHediffID() => nextHediffID++;
        private int nextHediffID;
        private int nextQuestID;
        private int nextLordID;
        public int GetNextQuestID() => nextQuestID++;
        public int GetNextLordID() => nextLordID++;
    }
}
