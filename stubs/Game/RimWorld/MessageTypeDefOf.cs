// Stand-in for the host game's message types (MessageTypeDefOf).
using Verse;

namespace RimWorld
{
    [DefOf]
    public static partial class MessageTypeDefOf
    {
        public static MessageTypeDef RejectInput;
        public static MessageTypeDef SilentInput;
        public static MessageTypeDef PositiveEvent;
        public static MessageTypeDef NeutralEvent;
        public static MessageTypeDef CautionInput;
        public static MessageTypeDef TaskCompletion;
    }
}
