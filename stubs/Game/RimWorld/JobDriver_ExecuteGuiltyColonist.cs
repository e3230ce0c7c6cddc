// Stand-in for the host game's JobDriver_ExecuteGuiltyColonist: its toils are the host's business; the stand-in has none.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse.AI;

namespace RimWorld
{
    public partial class JobDriver_ExecuteGuiltyColonist : JobDriver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IEnumerable<Toil> MakeNewToils() { yield break; }
    }
}
