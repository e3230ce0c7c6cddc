// Stand-in for the host game's DebugViewSettings: debug drawing switches, all off.
namespace Verse
{
    public static partial class DebugViewSettings
    {
        public static bool drawStealDebug;
    }
}
