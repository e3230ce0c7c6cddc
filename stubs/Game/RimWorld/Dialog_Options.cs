// Stand-in for the host game's options dialog (a window type the parts name).
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class Dialog_Options : Window
    {
        public override void DoWindowContents(Rect inRect) { }
    }
}
