// Stand-in for the host game's LogEntryDefOf: the core log entry kinds the parts name.
using Verse;

namespace RimWorld
{
    [DefOf]
    public static partial class LogEntryDefOf
    {
        public static LogEntryDef MeleeAttack;
    }
}
