// Stand-in for the host game's preferences (Prefs).
namespace Verse
{
    public static partial class Prefs
    {
        public static bool DevMode;
    }
}
