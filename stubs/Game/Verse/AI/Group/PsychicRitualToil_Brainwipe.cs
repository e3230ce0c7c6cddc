// Stand-in for the host game's PsychicRitualToil_Brainwipe: the brainwipe ritual's outcome.
using System.Runtime.CompilerServices;

namespace Verse.AI.Group
{
    public partial class PsychicRitualToil_Brainwipe
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyOutcome(object psychicRitual, Pawn invoker, Pawn target) { }
    }
}
