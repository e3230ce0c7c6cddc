// Stand-in for the host game's Pawn_PlayerSettings: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_PlayerSettings : IExposable
    {
        public RimWorld.HostilityResponseMode hostilityResponse = RimWorld.HostilityResponseMode.Flee;
        public Pawn pawn;
        public Pawn_PlayerSettings() { }
        public Pawn_PlayerSettings(Pawn pawn) : this() { this.pawn = pawn; }
        public virtual void ExposeData() { }
    }
}
