// Stand-in for the host game's story watching (StorytellerUtility, StoryDanger, StoryState, StoryWatcher).
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public enum StoryDanger : byte { None, Low, High }

    public static partial class StorytellerUtility
    {
        /// <summary>
        /// Fixed at 100; the game derives it from colony wealth and adaptation.
        /// </summary>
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
        /// <summary>
        /// Fixed at 1 here; the game's varies with adaptation.
        /// </summary>
        public float TotalThreatPointsFactor => 1f;
    }

    public partial class DangerWatcher
    {
        private readonly Map map;
        /// <summary>High while hostile pawns (not downed, not prisoners) are on the map.</summary>
        public StoryDanger DangerRating => map.mapPawns.AllPawns.Any(p => !p.Downed && !p.IsPrisoner && p.HostileTo(Faction.OfPlayer)) ? StoryDanger.High : StoryDanger.None;
        public DangerWatcher(Map map) { this.map = map; }
    }
}
