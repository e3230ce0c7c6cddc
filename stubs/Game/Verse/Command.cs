// Stand-in for the host game's Command: a gizmo button with a label, a top-right label and a click sound.
using UnityEngine;
using Verse.Sound;

namespace Verse
{
    public abstract partial class Command : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Texture icon;
        public SoundDef activateSound;
        public bool alsoClickIfOtherInGroupClicked = true;
        public virtual string Label => defaultLabel;
        public virtual string TopRightLabel => null;
        public virtual SoundDef CurActivateSound => activateSound;
        protected virtual void DisabledCheck() { }
        public override void ProcessInput(Event ev) => CurActivateSound?.PlayOneShotOnCamera();

        /// <summary>Checks whether it is disabled, draws its button and top-right label; a click on an enabled button counts.</summary>
        public override bool GizmoOnGUI(Vector2 topLeft, float maxWidth)
        {
            DisabledCheck();
            Rect rect = new Rect(topLeft.x, topLeft.y, 75f, 75f);
            bool clicked = Widgets.ButtonText(rect, Label, active: !disabled);
            string topRight = TopRightLabel;
            if (!topRight.NullOrEmpty()) Widgets.Label(new Rect(rect.x, rect.y, rect.width, 40f), topRight);
            if (disabled) TooltipHandler.TipRegion(rect, disabledReason);
            return clicked;
        }
    }
}
