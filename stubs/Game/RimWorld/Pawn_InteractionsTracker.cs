// Stand-in for the host game's Pawn_InteractionsTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_InteractionsTracker : IExposable
    {
        private int lastInteractionTime = -9999;
        public bool SocialFightPossible(Pawn otherPawn) => true;
        public void StartSocialFight(Pawn otherPawn, string messageKey = "MessageSocialFight") { }
        public Pawn pawn;
        public Pawn_InteractionsTracker() { }
        public Pawn_InteractionsTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }

        /// <summary>The host's interaction: the def's worker runs for this pawn and the recipient.</summary>
        public bool TryInteractWith(Pawn recipient, InteractionDef intDef)
        {
            if (recipient == null || recipient == pawn || intDef == null) return false;
            intDef.Worker.Interacted(pawn, recipient);
            return true;
        }
    }
}
