// Stand-in for the host game's main buttons (MainButtonDef): the button's tab window, made from its tabWindowClass.
using System;
using RimWorld;

namespace Verse
{
    public partial class MainButtonDef : Def
    {
        public Type tabWindowClass;
        private MainTabWindow tabWindowInt;
        /// <summary>The tab window the host opens when the button is clicked; made once.</summary>
        public MainTabWindow TabWindow => tabWindowInt ??= tabWindowClass == null ? null : (MainTabWindow)Activator.CreateInstance(tabWindowClass);
    }
}
