// Stand-in for the FloatSubMenus library's FloatSubMenu: a float menu option that opens a menu of its sub-options.
using System.Collections.Generic;
using Verse;

namespace FloatSubMenus
{
    public class FloatSubMenu : FloatMenuOption
    {
        public readonly List<FloatMenuOption> subOptions;

        public FloatSubMenu(string label, List<FloatMenuOption> subOptions, MenuOptionPriority priority = MenuOptionPriority.Default)
            : base(label, null, priority)
        {
            this.subOptions = subOptions;
            action = () => Find.WindowStack.Add(new FloatMenu(this.subOptions));
        }
    }
}
