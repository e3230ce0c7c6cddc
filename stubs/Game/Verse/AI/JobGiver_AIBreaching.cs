// Stand-in for the host game's JobGiver_AIBreaching: raiders break walls on their way.
namespace Verse.AI
{
    public partial class JobGiver_AIBreaching : ThinkNode_JobGiver
    {
        protected override Job TryGiveJob(Pawn pawn) => null;
    }
}
