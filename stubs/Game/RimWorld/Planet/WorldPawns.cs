// Stand-in for the host game's WorldPawns: pawns kept off any map.
using Verse.AI;
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld.Planet
{
    public enum PawnDiscardDecideMode : byte { Decide, KeepForever, Discard }

    public partial class WorldPawns
    {
        /// <summary>
        /// This gives every living world pawn here, not only the pawns kept forever.
        /// </summary>
        public IEnumerable<Pawn> ForcefullyKeptPawns => pawnsAlive;
        private readonly List<Pawn> pawnsAlive = new List<Pawn>();
        public IEnumerable<Pawn> AllPawnsAlive => pawnsAlive;
        public bool Contains(Pawn p) => pawnsAlive.Contains(p);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PassToWorld(Pawn pawn, PawnDiscardDecideMode discardMode = PawnDiscardDecideMode.Decide)
        {
            if (discardMode == PawnDiscardDecideMode.Discard) { pawnsAlive.Remove(pawn); return; }
            if (!pawnsAlive.Contains(pawn)) pawnsAlive.Add(pawn);
        }
        public void RemovePawn(Pawn p) => pawnsAlive.Remove(p);
    }
}
