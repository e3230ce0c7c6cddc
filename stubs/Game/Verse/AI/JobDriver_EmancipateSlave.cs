// Stand-in for the host game's JobDriver_EmancipateSlave: its toils are the host's business; the stand-in has none.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Verse.AI
{
    public partial class JobDriver_EmancipateSlave : JobDriver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IEnumerable<Toil> MakeNewToils() { yield break; }
    }
}
