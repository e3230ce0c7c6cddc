// Stand-in for the host game's PawnsArrivalModeDef: how raiders arrive, and its worker.
using System;
using Verse;

namespace RimWorld
{
    public partial class PawnsArrivalModeDef : Def
    {
        public Type workerClass;
        private PawnsArrivalModeWorker workerInt;
        public PawnsArrivalModeWorker Worker
        {
            get
            {
                if (workerInt == null && workerClass != null) { workerInt = (PawnsArrivalModeWorker)Activator.CreateInstance(workerClass); workerInt.def = this; }
                return workerInt;
            }
        }
    }
}
