// Stand-in for the host game's InteractionDef: a kind of social interaction and its worker class.
using System;
using Verse;

namespace RimWorld
{
    public partial class InteractionDef : Def
    {
        public Type workerClass = typeof(InteractionWorker);
        private InteractionWorker workerInt;
        public InteractionWorker Worker
        {
            get
            {
                if (workerInt == null) { workerInt = (InteractionWorker)Activator.CreateInstance(workerClass); workerInt.interaction = this; }
                return workerInt;
            }
        }
    }
}
