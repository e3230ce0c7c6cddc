// Stand-in for the host game's incident firing (FiringIncident, Storyteller.TryFire).
using Verse;

namespace RimWorld
{
    public partial class FiringIncident
    {
        public IncidentDef def;
        public IncidentParms parms;
        public object source;
        public FiringIncident(IncidentDef def, object source, IncidentParms parms = null) { this.def = def; this.source = source; this.parms = parms ?? new IncidentParms(); }
    }
}
