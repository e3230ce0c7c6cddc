// Stand-in for the host game's JobCondition: how a job ended.
namespace Verse.AI
{
    public enum JobCondition { None = 0, Ongoing = 1, Succeeded = 2, Incompletable = 4, InterruptOptional = 8, InterruptForced = 16, QueuedNoLongerValid = 32, Errored = 64, ErroredPather = 128 }
}
