// Stand-in for the host game's Tradeable: one row of a trade.
using Verse;

namespace RimWorld
{
    public partial class Tradeable
    {
        public Thing AnyThing;
    }
}
