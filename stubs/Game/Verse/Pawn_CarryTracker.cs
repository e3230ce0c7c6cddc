// Stand-in for the host game's Pawn_CarryTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;
using System.Runtime.CompilerServices;

namespace Verse
{
    public partial class Pawn_CarryTracker : IExposable
    {
        public ThingOwner innerContainer = new ThingOwner();
        public int AvailableStackSpace(ThingDef td) => 1;
        public Pawn pawn;
        public Pawn_CarryTracker() { }
        public Pawn_CarryTracker(Pawn pawn) : this() { this.pawn = pawn; }
        private Thing carriedThing;
        public Thing CarriedThing => carriedThing;

        /// <summary>Picks the thing up: it leaves the map and is held by the pawn.</summary>
        public bool TryStartCarry(Thing item)
        {
            if (carriedThing != null || item == null) return false;
            if (item.Spawned) item.DeSpawn();
            carriedThing = item;
            return true;
        }

        public int TryStartCarry(Thing item, int count, bool reserve = true) => TryStartCarry(item) ? item.stackCount : 0;
        /// <summary>Puts the held thing down at the cell on the pawn's map.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryDropCarriedThing(IntVec3 dropLoc, ThingPlaceMode mode, out Thing resultingThing, System.Action<Thing, int> placedAction = null)
        {
            resultingThing = carriedThing;
            if (carriedThing == null || pawn.Map == null) return false;
            carriedThing = null;
            GenSpawn.Spawn(resultingThing, dropLoc, pawn.Map);
            placedAction?.Invoke(resultingThing, resultingThing.stackCount);
            return true;
        }
        public virtual void ExposeData() { }
    }
}
