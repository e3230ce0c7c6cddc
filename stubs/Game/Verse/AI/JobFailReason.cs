// Stand-in for the host game's JobFailReason: why a work giver gave no job.
namespace Verse.AI
{
    public static partial class JobFailReason
    {
        public static string Reason { get; private set; }
        public static void Is(string reason, string jobString = null) { Reason = reason; }
        public static void Clear() { Reason = null; }
    }
}
