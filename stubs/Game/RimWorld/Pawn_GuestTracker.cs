// Stand-in for the host game's Pawn_GuestTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_GuestTracker : IExposable
    {
        public float resistance;
        public float will;
        public bool recruitable = true;
        public Faction hostFactionInt;
        public Faction HostFaction => hostFactionInt;
        public bool PrisonerIsSecure => IsPrisoner;
        /// <summary>
        /// This is always true here, whereas in the game it depends on how recently the pawn was
        /// last interacted with.
        /// </summary>
        public bool ScheduledForInteraction => true;
        public GuestStatus GuestStatus => IsSlave ? GuestStatus.Slave : IsPrisoner ? GuestStatus.Prisoner : GuestStatus.Guest;
        public bool Recruitable { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => recruitable; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set => recruitable = value; }
        public void SetGuestStatus(Faction newHost, GuestStatus guestStatus = GuestStatus.Guest) { hostFactionInt = newHost; isPrisoner = newHost != null && guestStatus == GuestStatus.Prisoner; isSlave = newHost != null && guestStatus == GuestStatus.Slave; }
        public Pawn pawn;
        public Pawn_GuestTracker() { }
        public PrisonerInteractionModeDef interactionMode;
        public bool isPrisoner;
        public bool isSlave;
        public bool IsPrisoner => isPrisoner;
        public bool IsSlave => isSlave;
        public Pawn_GuestTracker(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
