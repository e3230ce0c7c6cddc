// Stand-in for the host game's world objects that travel (Caravan, CaravanArrivalAction).
using Verse.AI;
using RimWorld;
using System.Linq;
using System.Collections.Generic;
using Verse;

namespace RimWorld.Planet
{
    public partial class Caravan : WorldObject
    {
        public ThingOwner pawns = new ThingOwner();
        public CaravanArrivalAction arrivalAction;
        public bool ContainsPawn(Pawn p) => pawnsList.Contains(p);
        public void RemovePawn(Pawn p) => pawnsList.Remove(p);
        public List<Pawn> pawnsList = new List<Pawn>();
        public List<Pawn> PawnsListForReading => pawnsList;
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
        private bool accepted;
        public bool Accepted => accepted;
        public static implicit operator FloatMenuAcceptanceReport(bool value) => new FloatMenuAcceptanceReport { accepted = value };
        public static implicit operator bool(FloatMenuAcceptanceReport r) => r.accepted;
    }
}
