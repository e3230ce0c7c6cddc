// Stand-in for the host game's animal training (TrainableDef, Pawn_TrainingTracker).
using Verse;

namespace RimWorld
{
    public partial class TrainableDef : Def { }

    public partial class Pawn_TrainingTracker : IExposable
    {
        private Pawn pawn;
        public Pawn_TrainingTracker(Pawn pawn) { this.pawn = pawn; }
        public bool HasLearned(TrainableDef td) => false;
        public void ExposeData() { }
    }
}
