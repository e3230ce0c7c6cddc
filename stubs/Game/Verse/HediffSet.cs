// Stand-in for the host game's HediffSet: the hediffs a pawn has.
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class HediffSet
    {
        public Pawn pawn;
        public List<Hediff> hediffs = new List<Hediff>();
        public HediffSet(Pawn pawn) { this.pawn = pawn; }
    }
}
