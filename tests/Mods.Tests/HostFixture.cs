using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

namespace Mods.Tests
{
    /// <summary>Runs the host's start once for the whole run: every part loaded, a game with one map and two colonists.</summary>
    public class HostFixture
    {
        public HostFixture()
        {
            Log.Echo = false;
            HostLoader.Start();
        }

        public Map Map => Find.CurrentMap;
        public Pawn Colonist(string name) => Map.mapPawns.FreeColonists.First(p => p.LabelShort == name);
        public T ModOf<T>() where T : Mod => LoadedModManager.GetMod<T>();

        /// <summary>Opens a window, draws one frame, and returns it.</summary>
        public static T Draw<T>(T window) where T : Window
        {
            if (!Find.WindowStack.IsOpen(window)) Find.WindowStack.Add(window);
            GUIRecord.NewFrame();
            window.WindowOnGUI();
            return window;
        }

        /// <summary>Clicks the drawn control with this text and draws the window again.</summary>
        public static void Click(Window window, string text)
        {
            GUIRecord.ClickOn(text);
            window.WindowOnGUI();
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
