// Stand-in for the host game's tab strip (TabRecord, TabDrawer): each tab is a button above the rect.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public partial class TabRecord
    {
        public string label;
        public Action clickedAction;
        public bool selected;
        public TabRecord(string label, Action clickedAction, bool selected) { this.label = label; this.clickedAction = clickedAction; this.selected = selected; }
    }

    public static partial class TabDrawer
    {
        public static TabRecord DrawTabs<TTabRecord>(Rect baseRect, List<TTabRecord> tabs, float maxTabWidth = 200f) where TTabRecord : TabRecord
        {
            TabRecord clicked = null;
            float w = tabs.Count == 0 ? 0f : Mathf.Min(maxTabWidth, baseRect.width / tabs.Count);
            // selected is ignored: every tab is a plain button, where the game draws the selected
            // one apart.
            for (int i = 0; i < tabs.Count; i++)
                if (Widgets.ButtonText(new Rect(baseRect.x + i * w, baseRect.y - 32f, w, 32f), tabs[i].label)) clicked = tabs[i];
            clicked?.clickedAction?.Invoke();
            return clicked;
        }
    }
}
