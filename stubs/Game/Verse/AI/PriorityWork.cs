// Stand-in for the host game's PriorityWork: work a pawn was ordered to do first.
namespace Verse.AI
{
    public partial class PriorityWork : IExposable
    {
        private Pawn pawn;
        public PriorityWork() { }
        public PriorityWork(Pawn pawn) { this.pawn = pawn; }
        public bool IsPrioritized => false;
        public void ClearPrioritizedWorkAndJobQueue() { }
        public void ExposeData() { }
    }
}
