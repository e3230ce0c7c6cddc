// Stand-in for the host game's story watching (StorytellerUtility, StoryDanger, StoryState, StoryWatcher).
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public enum StoryDanger : byte { None, Low, High }

    public static partial class StorytellerUtility
    {
        public static float DefaultThreatPointsNow(IIncidentTarget target) => 100f;
    }

    public partial class StoryState : IExposable
    {
        public Faction lastRaidFaction;
        private IIncidentTarget target;
        private int lastThreatBigTick = -1;
        public StoryState(IIncidentTarget target) { this.target = target; }
        public int LastThreatBigTick => lastThreatBigTick;
        public void ExposeData() { }
    }

    public partial class StoryWatcher
    {
        public StatsRecord statsRecord = new StatsRecord();
        public StoryWatcher_Adaptation watcherAdaptation = new StoryWatcher_Adaptation();
    }

    public partial class StoryWatcher_Adaptation
    {
        public float TotalThreatPointsFactor => 1f;
    }

    public partial class DangerWatcher
    {
        private readonly Map map;
        public StoryDanger DangerRating = StoryDanger.None;
        public DangerWatcher(Map map) { this.map = map; }
    }
}
