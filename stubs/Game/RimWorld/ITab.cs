// Stand-in for the host game's inspect tabs (ITab): a tab of the inspect pane, filled by its subclass.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public abstract partial class ITab : InspectTabBase
    {
        protected object SelObject => Find.Selector.SingleSelectedObject;
        protected Thing SelThing => Find.Selector.SingleSelectedThing;
        /// <summary>The host calls this when the tab is closed.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CloseTab() { }
    }
}
