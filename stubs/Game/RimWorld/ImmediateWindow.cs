// Stand-in for the host game's ImmediateWindow: a window drawn each frame by a callback.
using System;
using UnityEngine;
using Verse;

namespace Verse
{
    public partial class ImmediateWindow : Window
    {
        public Action doWindowFunc;
        public Vector2 windowSize;
        public override Vector2 InitialSize => windowSize;
        public override void DoWindowContents(Rect inRect) => doWindowFunc?.Invoke();
    }
}
