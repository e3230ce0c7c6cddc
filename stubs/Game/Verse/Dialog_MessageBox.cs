// Stand-in for the host game's message box (Dialog_MessageBox): shows a text.
using UnityEngine;

namespace Verse
{
    public partial class Dialog_MessageBox : Window
    {
        public SoundDef soundAmbient;
        public SoundDef soundAppear;
        public SoundDef soundClose;
        public string text;
        public string buttonAText;
        public System.Action buttonAAction;
        public Dialog_MessageBox(string text, string buttonAText = null, System.Action buttonAAction = null) { this.text = text; this.buttonAText = buttonAText; this.buttonAAction = buttonAAction; }
        /// <summary>A box whose "Confirm" button runs the action and closes it.</summary>
        public static Dialog_MessageBox CreateConfirmation(string text, System.Action confirmedAct, bool destructive = false, string title = null, WindowLayer layer = WindowLayer.Dialog) =>
            new Dialog_MessageBox(text, "Confirm", confirmedAct) { layer = layer };
        /// <summary>
        /// Draws only button A, so CreateConfirmation boxes lack RimWorld's cancel button and drop
        /// its title and destructive flag.
        /// </summary>
        public override void DoWindowContents(Rect inRect)
        {
            Widgets.Label(inRect, text);
            if (buttonAText != null && Widgets.ButtonText(new Rect(inRect.x, inRect.yMax - 35f, inRect.width / 2f, 35f), buttonAText)) { buttonAAction?.Invoke(); Close(); }
        }
    }
}
