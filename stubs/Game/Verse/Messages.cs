// Stand-in for the host game's messages (Messages, Message, MessageTypeDef): every message shown is recorded.
using System.Collections.Generic;
using RimWorld;

namespace Verse
{
    public partial class MessageTypeDef : Def { }

    public partial class Message
    {
        public string text;
        public MessageTypeDef def;
        public Message(string text, MessageTypeDef def) { this.text = text; this.def = def; }
    }

    public static partial class Messages
    {
        /// <summary>Every message shown, in order.</summary>
        public static readonly List<Message> Shown = new List<Message>();
        /// <summary>
        /// Only appends to Shown and ignores historical. The game puts the message on screen and,
        /// when historical, keeps it in the message archive.
        /// </summary>
        public static void Message(string text, MessageTypeDef def, bool historical = true) => Shown.Add(new Message(text, def));
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Message(string text, LookTargets lookTargets, MessageTypeDef def, bool historical = true) => Message(text, def, historical);
        public static bool Has(string part) => Shown.Exists(m => m.text != null && m.text.Contains(part));
    }

    public partial class LookTargets
    {
        public List<TargetInfo> targets = new List<TargetInfo>();
        public LookTargets(Thing t) { targets.Add(t); }
        public LookTargets(TargetInfo t) { targets.Add(t); }
        public static implicit operator LookTargets(Thing t) => new LookTargets(t);
    }
}
