// Stand-in for the host game's MentalStateHandler: holds the pawn's current mental state, if any.
using System;

namespace Verse.AI
{
    public partial class MentalStateHandler : IExposable
    {
        public Pawn pawn;
        private MentalState curStateInt;
        public MentalStateHandler() { }
        public MentalStateHandler(Pawn pawn) { this.pawn = pawn; }
        public MentalState CurState => curStateInt;
        public MentalStateDef CurStateDef => curStateInt?.def;
        public bool InMentalState => curStateInt != null;

        /// <summary>Starts the state of the def's class; a pawn already in a state stays in it.</summary>
        public bool TryStartMentalState(MentalStateDef stateDef, string reason = null, bool forced = false, bool forceWake = false, bool causedByMood = false, Pawn otherPawn = null, bool transitionSilently = false, bool causedByDamage = false, bool causedByPsycast = false)
        {
            // Only a current state blocks the start here; the game's handler also refuses, unless
            // forced, when the def's worker says the state cannot occur for the pawn.
            if (curStateInt != null && !forced) return false;
            MentalState state = (MentalState)Activator.CreateInstance(stateDef.stateClass);
            state.pawn = pawn;
            state.def = stateDef;
            state.PreStart();
            curStateInt = state;
            state.PostStart(reason);
            return true;
        }

        public bool TryStartMentalState(MentalStateDef stateDef, string reason, bool forced, bool forceWake, Pawn otherPawn, bool transitionSilently = false, bool causedByMood = false, bool causedByDamage = false) =>
            TryStartMentalState(stateDef, reason, forced, forceWake, causedByMood, otherPawn, transitionSilently, causedByDamage);
        public void ClearMentalStateDirect() { curStateInt = null; }
        public virtual void ExposeData() { }
    }
}
