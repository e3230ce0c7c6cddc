// Stand-in for the host game's MentalBreakWorker: starts a mental break of its def.
using System.Runtime.CompilerServices;
using RimWorld;

namespace Verse.AI
{
    public partial class MentalBreakWorker
    {
        public MentalBreakDef def;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool TryStart(Pawn pawn, string reason, bool causedByMood)
        {
            bool started = def.mentalState != null && pawn.mindState.mentalStateHandler.TryStartMentalState(def.mentalState, reason, false, causedByMood);
            if (started) TrySendLetter(pawn, "LetterMentalBreak", reason);
            return started;
        }
        /// <summary>
        /// Sends no letter in this stub, unlike RimWorld, but still reports success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool TrySendLetter(Pawn pawn, string textKey, string reason) => true;
    }
}
