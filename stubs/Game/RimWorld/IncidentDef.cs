// Stand-in for the host game's IncidentDef: an incident and its worker.
using System;
using Verse;

namespace RimWorld
{
    public partial class IncidentDef : Def
    {
        public Type workerClass;
        private IncidentWorker workerInt;
        public IncidentWorker Worker
        {
            get
            {
                if (workerInt == null && workerClass != null) { workerInt = (IncidentWorker)Activator.CreateInstance(workerClass); workerInt.def = this; }
                return workerInt;
            }
        }
    }
}
