// Stand-in for the host game's LogEntry: one line of the play log, shown from a pawn's point of view.
using System.Collections.Generic;

namespace Verse
{
    public abstract partial class LogEntry : IExposable
    {
        protected LogEntryDef def;
        protected int ticksAbs = -1;
        public LogEntryDef Def => def;
        public int Tick => ticksAbs;
        public LogEntry(LogEntryDef def = null)
        {
            this.def = def;
            ticksAbs = GenTicks.TicksAbs;
        }
        public virtual bool Concerns(Thing t) => false;
        public virtual IEnumerable<Thing> GetConcerns() { yield break; }
        public string ToGameStringFromPOV(Thing pov, bool forceLog = false) => ToGameStringFromPOV_Worker(pov, forceLog);
        protected abstract string ToGameStringFromPOV_Worker(Thing pov, bool forceLog);
        public virtual void ExposeData()
        {
            Scribe_Values.Look(ref ticksAbs, "ticksAbs");
            Scribe_Defs.Look(ref def, "def");
        }
    }
}
