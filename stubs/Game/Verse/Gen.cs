// Stand-in for the host game's general helpers (Gen): interval checks spread over things by their id.
namespace Verse
{
    public static partial class Gen
    {
        public static int HashOffsetTicks(this Thing t) => Find.TickManager.TicksGame + t.thingIDNumber.GetHashCode();
        public static bool IsHashIntervalTick(this Thing t, int interval) => interval > 0 && (GenTicks.TicksGame + t.thingIDNumber) % interval == 0;
    }
}
