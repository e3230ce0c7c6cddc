// Stand-in for the host game's Pawn_ApparelTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_ApparelTracker : IExposable
    {
        public Pawn pawn;
        public Pawn_ApparelTracker() { }
        public Pawn_ApparelTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
        private readonly List<Apparel> worn = new List<Apparel>();
        public List<Apparel> WornApparel => worn;
        public void Wear(Apparel newApparel) { worn.Add(newApparel); newApparel.wearer = pawn; }
    }
}
