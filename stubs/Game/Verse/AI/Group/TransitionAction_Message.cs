// Stand-in for the host game's transition actions (TransitionAction_Message, TransitionAction_Custom).
using System;
using RimWorld;

namespace Verse.AI.Group
{
    public partial class TransitionAction_Message : TransitionAction
    {
        public string message;
        public MessageTypeDef type;
        public TransitionAction_Message(string message, string repeatAvoiderTag = null, float repeatAvoiderSeconds = 1f) { this.message = message; }
        /// <summary>
        /// The repeat-avoider and historical arguments are ignored, so unlike RimWorld a repeated
        /// message is shown every time it fires.
        /// </summary>
        public TransitionAction_Message(string message, MessageTypeDef messageType, string repeatAvoiderTag = null, float repeatAvoiderSeconds = 1f, bool historical = true) { this.message = message; type = messageType; }
        public override void DoAction(Transition trans) => Messages.Message(message, type ?? MessageTypeDefOf.NeutralEvent);
    }

    public partial class TransitionAction_Custom : TransitionAction
    {
        public Action action;
        public Action<Transition> actionWithArg;
        public TransitionAction_Custom(Action action) { this.action = action; }
        public TransitionAction_Custom(Action<Transition> actionWithArg) { this.actionWithArg = actionWithArg; }
        public override void DoAction(Transition trans) { action?.Invoke(); actionWithArg?.Invoke(trans); }
    }
}
