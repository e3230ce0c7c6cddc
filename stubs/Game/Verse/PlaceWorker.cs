// Stand-in for the host game's placement rules (PlaceWorker, AcceptanceReport).
using UnityEngine;

namespace Verse
{
    public abstract partial class PlaceWorker
    {
        public virtual AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot, Map map, Thing thingToIgnore = null, Thing thing = null) => true;
        public virtual void DrawGhost(ThingDef def, IntVec3 center, Rot4 rot, Color ghostCol, Thing thing = null) { }
    }

    public struct AcceptanceReport
    {
        private readonly string reasonTextInt;
        private readonly bool acceptedInt;
        public AcceptanceReport(string reasonText) { acceptedInt = false; reasonTextInt = reasonText; }
        private AcceptanceReport(bool accepted) { acceptedInt = accepted; reasonTextInt = null; }
        public bool Accepted => acceptedInt;
        public string Reason => reasonTextInt;
        public static implicit operator AcceptanceReport(bool value) => new AcceptanceReport(value);
        public static implicit operator AcceptanceReport(string value) => new AcceptanceReport(value);
        public static implicit operator AcceptanceReport(TaggedString value) => new AcceptanceReport(value.RawText);
    }
}
