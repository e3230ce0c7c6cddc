// Stand-in for the host game's IJobEndable: anything a job's end conditions can be attached to.
namespace Verse.AI
{
    public partial interface IJobEndable
    {
        Pawn GetActor();
        void AddEndCondition(System.Func<JobCondition> newEndCondition);
    }
}
