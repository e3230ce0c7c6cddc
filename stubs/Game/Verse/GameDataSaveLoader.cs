// Stand-in for the host game's GameDataSaveLoader: saves the current game.
using System.Runtime.CompilerServices;

namespace Verse
{
    public static partial class GameDataSaveLoader
    {
        public static int SavedCount;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveGame(string fileName) { SavedCount++; }
    }
}
