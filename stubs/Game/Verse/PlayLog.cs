// Stand-in for the host game's PlayLog: the game's list of log entries, newest first.
using System.Collections.Generic;

namespace Verse
{
    public partial class PlayLog : IExposable
    {
        private List<LogEntry> entries = new List<LogEntry>();
        public List<LogEntry> AllEntries => entries;
        public void Add(LogEntry entry) => entries.Insert(0, entry);
        public void ExposeData() => Scribe_Collections.Look(ref entries, "entries", LookMode.Deep);
    }
}
