// Stand-in for the host game's RaidStrategyDef: a raid strategy and its worker.
using System;
using Verse;

namespace RimWorld
{
    public partial class RaidStrategyDef : Def
    {
        public Type workerClass;
        public bool pawnsCanBringFood;
        private RaidStrategyWorker workerInt;
        public RaidStrategyWorker Worker
        {
            get
            {
                if (workerInt == null && workerClass != null) { workerInt = (RaidStrategyWorker)Activator.CreateInstance(workerClass); workerInt.def = this; }
                return workerInt;
            }
        }
    }
}
