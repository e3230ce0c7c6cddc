// Stand-in for the host game's TargetIndex: which of a job's three targets.
namespace Verse.AI
{
    public enum TargetIndex : byte { None, A, B, C }
}
