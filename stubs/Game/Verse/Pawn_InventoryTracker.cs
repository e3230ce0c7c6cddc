// Stand-in for the host game's Pawn_InventoryTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public partial class Pawn_InventoryTracker : IExposable
    {
        public bool Contains(Thing item) => innerContainer.Contains(item);
        public ThingOwner innerContainer = new ThingOwner();
        public Pawn pawn;
        public Pawn_InventoryTracker() { }
        public Pawn_InventoryTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
