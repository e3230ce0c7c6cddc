// Stand-in for the host game's work givers (WorkGiver, WorkGiver_Scanner, WorkGiver_Warden).
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class WorkGiverDef : Def
    {
        public System.Type giverClass;
        public WorkTypeDef workType;
        private WorkGiver workerInt;
        public WorkGiver Worker
        {
            get
            {
                if (workerInt == null && giverClass != null) { workerInt = (WorkGiver)System.Activator.CreateInstance(giverClass, true); workerInt.def = this; }
                return workerInt;
            }
        }
    }

    public abstract partial class WorkGiver
    {
        public WorkGiverDef def;
    }

    public abstract partial class WorkGiver_Scanner : WorkGiver
    {
        public virtual ThingRequest PotentialWorkThingRequest => ThingRequest.ForGroup(ThingRequestGroup.Undefined);
        public virtual PathEndMode PathEndMode => PathEndMode.Touch;
        public virtual Job JobOnThing(Pawn pawn, Thing t, bool forced = false) => null;
        public virtual bool HasJobOnThing(Pawn pawn, Thing t, bool forced = false) => JobOnThing(pawn, t, forced) != null;
        public virtual bool Prioritized => false;
    }

    public abstract partial class WorkGiver_Warden : WorkGiver_Scanner
    {
        public override ThingRequest PotentialWorkThingRequest => ThingRequest.ForGroup(ThingRequestGroup.Pawn);
        public override PathEndMode PathEndMode => PathEndMode.OnCell;
        /// <summary>
        /// Checks only prisoner status, spawning, death and reservation, while RimWorld also
        /// rejects forbidden prisoners, aggressive mental states and prisoners the warden cannot
        /// reach.
        /// </summary>
        protected bool ShouldTakeCareOfPrisoner(Pawn warden, Thing prisoner, bool forced = false) =>
            prisoner is Pawn p && p.IsPrisonerOfColony && p.Spawned && !p.Dead && warden.CanReserve(p);
    }
}
