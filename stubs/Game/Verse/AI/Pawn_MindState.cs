// Stand-in for the host game's Pawn_MindState: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;

namespace Verse.AI
{
    public partial class Pawn_MindState : IExposable
    {
        public RimWorld.BreachingTargetData breachingTarget;
        public Thing enemyTarget;
        public int interactionsToday;
        public int lastAssignedInteractTime = -99999;
        public PriorityWork priorityWork;
        public Pawn pawn;
        public Pawn_MindState() { }
        public MentalBreaker mentalBreaker;
        public MentalStateHandler mentalStateHandler;
        public PawnDuty duty;
        /// <summary>
        /// Does nothing here, while the game's mind state records the harm and may change how the
        /// pawn behaves.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Notify_DamageTaken(DamageInfo dinfo) { }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Notify_DangerousExploderAboutToExplode(Thing exploder) { }
        public Pawn_MindState(Pawn pawn) : this() { this.pawn = pawn; mentalBreaker = new MentalBreaker(pawn); mentalStateHandler = new MentalStateHandler(pawn); }
        public virtual void ExposeData() { }
    }
}
