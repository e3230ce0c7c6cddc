// Stand-in for the host game's developer switches (DebugSettings).
namespace Verse
{
    public static partial class DebugSettings
    {
        public static bool godMode;
    }
}
