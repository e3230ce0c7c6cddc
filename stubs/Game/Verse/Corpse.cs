// Stand-in for the host game's Corpse: a dead pawn held in a thing.
namespace Verse
{
    public partial class Corpse : ThingWithComps
    {
        public int Age;
        public Pawn InnerPawn;
    }
}
