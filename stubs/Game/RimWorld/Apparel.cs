// Stand-in for the host game's apparel (Apparel): a thing worn by a pawn, maybe once worn by a corpse.
using Verse;

namespace RimWorld
{
    public partial class Apparel : ThingWithComps
    {
        public Pawn wearer;
        public bool wornByCorpseInt;
        public Pawn Wearer => wearer;
        public bool WornByCorpse => wornByCorpseInt;
    }
}
