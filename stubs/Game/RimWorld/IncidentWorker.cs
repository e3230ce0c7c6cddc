// Stand-in for the host game's IncidentWorker: runs an incident from its parameters.
using Verse;

namespace RimWorld
{
    public partial class IncidentWorker
    {
        public IncidentDef def;
        public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);
        protected virtual bool TryExecuteWorker(IncidentParms parms) => false;
    }
}
