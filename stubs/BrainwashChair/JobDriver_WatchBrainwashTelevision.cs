// Stand-in for the brainwash chair mod's JobDriver_WatchBrainwashTelevision: watching the set brainwashes the pawn once the watch is done.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI;

public class JobDriver_WatchBrainwashTelevision : JobDriver
{
    /// <summary>Pawns the set has brainwashed, in order.</summary>
    public static readonly List<Pawn> Brainwashed = new List<Pawn>();

    protected override IEnumerable<Toil> MakeNewToils()
    {
        yield return new Toil { initAction = BrainwashEffect };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void BrainwashEffect()
    {
        Brainwashed.Add(pawn);
    }
}
