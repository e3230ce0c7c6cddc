// Stand-in for the host game's InspectTabBase: a tab with a size whose contents FillTab draws.
using UnityEngine;

namespace Verse
{
    public abstract partial class InspectTabBase
    {
        public string labelKey;
        protected Vector2 size;
        public Vector2 Size => size;
        protected abstract void FillTab();
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void OnOpen() { }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Notify_ClickOutsideWindow() { }
        /// <summary>The host's draw of the open tab: its contents inside a group of its size.</summary>
        public void DoTabGUI()
        {
            GUI.BeginGroup(new Rect(0f, 0f, size.x, size.y));
            FillTab();
            GUI.EndGroup();
        }
    }
}
