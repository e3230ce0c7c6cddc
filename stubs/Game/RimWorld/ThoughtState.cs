// Stand-in for the host game's ThoughtState: whether a situational thought is active, and at which stage.
namespace RimWorld
{
    public struct ThoughtState
    {
        private int stageIndex;
        private const int InactiveIndex = -99999;
        public bool Active => stageIndex != InactiveIndex;
        public int StageIndex => stageIndex;
        public static ThoughtState ActiveDefault => new ThoughtState { stageIndex = 0 };
        public static ThoughtState Inactive => new ThoughtState { stageIndex = InactiveIndex };
        public static ThoughtState ActiveAtStage(int stageIndex) => new ThoughtState { stageIndex = stageIndex };
        public static implicit operator ThoughtState(bool value) => value ? ActiveDefault : Inactive;
        public override string ToString() => Active ? "Active(" + stageIndex + ")" : "Inactive";
    }
}
