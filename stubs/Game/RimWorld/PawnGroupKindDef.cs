// Stand-in for the host game's PawnGroupKindDef: a kind of pawn group (combat, trader...).
using Verse;

namespace RimWorld
{
    public partial class PawnGroupKindDef : Def
    {
        public System.Type workerClass;
        public PawnGroupKindWorker Worker => workerInt ??= new PawnGroupKindWorker();
        private PawnGroupKindWorker workerInt;
    }
}
