// Stand-in for the host game's ThoughtWorker_AlwaysActive: a situational thought that always applies.
namespace RimWorld
{
    public partial class ThoughtWorker_AlwaysActive : ThoughtWorker
    {
        protected override ThoughtState CurrentStateInternal(Verse.Pawn p) => ThoughtState.ActiveDefault;
    }
}
