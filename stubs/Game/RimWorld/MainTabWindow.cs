// Stand-in for the host game's main tab window (MainTabWindow): a window opened from a main button.
using Verse;

namespace RimWorld
{
    public abstract partial class MainTabWindow : Window
    {
        public MainTabWindow() { }
        public virtual UnityEngine.Vector2 RequestedTabSize => new UnityEngine.Vector2(1010f, 684f);
        public override UnityEngine.Vector2 InitialSize => RequestedTabSize;
    }
}
