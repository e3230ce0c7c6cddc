// Stand-in for the host game's world objects that travel (Caravan, CaravanArrivalAction).
using Verse.AI;
using RimWorld;
using System.Linq;
using System.Collections.Generic;
using Verse;

namespace RimWorld.Planet
{
    public partial class Caravan : WorldObject, IThingHolder
    {
        public ThingOwner pawns;
        public CaravanArrivalAction arrivalAction;
        public Caravan() { pawns = new ThingOwner(this); }
        public IThingHolder ParentHolder => null;
        public bool ContainsPawn(Pawn p) => pawns.Contains(p);
        public void RemovePawn(Pawn p) => pawns.Remove(p);
        public List<Pawn> PawnsListForReading => pawns.OfType<Pawn>().ToList();
    }

    public abstract partial class CaravanArrivalAction : IExposable
    {
        public abstract string Label { get; }
        public abstract string ReportString { get; }
        public abstract void Arrived(Caravan caravan);
        public virtual FloatMenuAcceptanceReport StillValid(Caravan caravan, int destinationTile) => true;
        public virtual void ExposeData() { }
    }

    public partial struct FloatMenuAcceptanceReport
    {
        /// <summary>
        /// The report holds only acceptance here; the game's report also carries a failure reason.
        /// </summary>
        private bool accepted;
        public bool Accepted => accepted;
        public static implicit operator FloatMenuAcceptanceReport(bool value) => new FloatMenuAcceptanceReport { accepted = value };
        public static implicit operator bool(FloatMenuAcceptanceReport r) => r.accepted;
    }
}
