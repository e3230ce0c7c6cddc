// Stand-in for the host game's StatsRecord: counters of the game's events.
namespace RimWorld
{
    public partial class StatsRecord
    {
        public int numRaidsEnemy;
        public int numThreatBigs;
    }
}
