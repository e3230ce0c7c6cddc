// Stand-in for the host game's inspect pane window (MainTabWindow_Inspect): holds the open tab.
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class MainTabWindow_Inspect : Window
    {
        public InspectTabBase OpenTab;
        public override void DoWindowContents(Rect inRect) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseOpenTab()
        {
            (OpenTab as ITab)?.CloseTab();
            OpenTab = null;
        }
    }
}
