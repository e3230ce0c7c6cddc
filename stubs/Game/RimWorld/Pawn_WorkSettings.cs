// Stand-in for the host game's Pawn_WorkSettings: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_WorkSettings : IExposable
    {
        public Pawn pawn;
        public Pawn_WorkSettings() { }
        public Pawn_WorkSettings(Pawn pawn) : this() { this.pawn = pawn; }
        private readonly Dictionary<WorkTypeDef, int> priorities = new Dictionary<WorkTypeDef, int>();
        /// <summary>A colonist does every work type at the default priority 3 unless set otherwise.</summary>
        public int GetPriority(WorkTypeDef w) => priorities.TryGetValue(w, out int p) ? p : 3;
        public virtual void ExposeData() { }
    }
}
