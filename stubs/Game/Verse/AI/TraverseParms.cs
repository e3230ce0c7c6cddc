// Stand-in for the host game's TraverseParms: who travels and how far they may go.
namespace Verse.AI
{
    public partial struct TraverseParms
    {
        public Pawn pawn;
        public TraverseMode mode;
        public Danger maxDanger;
        public bool canBashDoors;
        public bool canBashFences;
        /// <summary>
        /// alwaysUseAvoidGrid is dropped here, while the game's TraverseParms stores it.
        /// </summary>
        public static TraverseParms For(Pawn pawn, Danger maxDanger = Danger.Deadly, TraverseMode mode = TraverseMode.ByPawn, bool canBashDoors = false, bool alwaysUseAvoidGrid = false, bool canBashFences = false) =>
            new TraverseParms { pawn = pawn, maxDanger = maxDanger, mode = mode, canBashDoors = canBashDoors, canBashFences = canBashFences };
        public static TraverseParms For(TraverseMode mode, Danger maxDanger = Danger.Deadly, bool canBashDoors = false, bool alwaysUseAvoidGrid = false, bool canBashFences = false) =>
            new TraverseParms { mode = mode, maxDanger = maxDanger, canBashDoors = canBashDoors, canBashFences = canBashFences };
    }
}
