// Stand-in for the host game's InteractionWorker: what happens when one pawn interacts with another.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class InteractionWorker
    {
        public InteractionDef interaction;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Interacted(Pawn initiator, Pawn recipient) { }
    }
}
