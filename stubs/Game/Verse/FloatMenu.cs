// Stand-in for the host game's float menus (FloatMenu, FloatMenuOption, MenuOptionPriority): a window listing options, each a clickable label.
using System;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public enum MenuOptionPriority { DisabledOption = -10, VeryLow = 5, Low = 10, Default = 20, High = 30, InitiateSocial = 40, AttackEnemy = 50 }

    public partial class FloatMenuOption
    {
        public string Label;
        public Action action;
        public MenuOptionPriority Priority;
        public Action<Rect> mouseoverGuiAction;
        public bool Disabled => action == null;
        public FloatMenuOption(string label, Action action, MenuOptionPriority priority = MenuOptionPriority.Default, Action<Rect> mouseoverGuiAction = null, Thing revalidateClickTarget = null, float extraPartWidth = 0f, Func<Rect, bool> extraPartOnGUI = null, RimWorld.Planet.WorldObject revalidateWorldClickTarget = null, bool playSelectionSound = true, int orderInPriority = 0)
        {
            Label = label; this.action = action; Priority = priority; this.mouseoverGuiAction = mouseoverGuiAction;
        }
        /// <summary>Draws the option as a button; the mouse over it runs its mouseover action, a click its action. Returns true when clicked.</summary>
        public virtual bool DoGUI(Rect rect)
        {
            if (Mouse.IsOver(rect)) mouseoverGuiAction?.Invoke(rect);
            if (Widgets.ButtonText(rect, Label, active: !Disabled)) { action?.Invoke(); return true; }
            return false;
        }
    }

    public partial class FloatMenu : Window
    {
        public List<FloatMenuOption> options;
        public FloatMenu(List<FloatMenuOption> options) { this.options = options; }
        public override Vector2 InitialSize => new Vector2(300f, 30f * (options?.Count ?? 0) + 36f);
        public override void DoWindowContents(Rect inRect)
        {
            for (int i = 0; i < options.Count; i++)
                if (options[i].DoGUI(new Rect(0f, i * 30f, inRect.width, 30f))) { Close(); return; }
        }
    }
}

namespace RimWorld.Planet
{
    public partial class WorldObject { }
}
