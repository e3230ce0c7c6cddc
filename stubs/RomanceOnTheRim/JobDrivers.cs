// Stand-in for the Romance on the Rim mod's date job drivers: each builds its own (here empty) toils.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse.AI;

namespace RomanceOnTheRim
{
    public class JobDriver_InitiateKiss : JobDriver { [MethodImpl(MethodImplOptions.NoInlining)] protected override IEnumerable<Toil> MakeNewToils() { yield break; } }
    public class JobDriver_PillowTalk : JobDriver { [MethodImpl(MethodImplOptions.NoInlining)] protected override IEnumerable<Toil> MakeNewToils() { yield break; } }
    public class JobDriver_PlayInstrumentForLover : JobDriver { [MethodImpl(MethodImplOptions.NoInlining)] protected override IEnumerable<Toil> MakeNewToils() { yield break; } }
    public class JobDriver_SkygazeTogether : JobDriver { [MethodImpl(MethodImplOptions.NoInlining)] protected override IEnumerable<Toil> MakeNewToils() { yield break; } }
    public class JobDriver_ShareReading : JobDriver { [MethodImpl(MethodImplOptions.NoInlining)] protected override IEnumerable<Toil> MakeNewToils() { yield break; } }
    public class JobDriver_ReadTogether : JobDriver { [MethodImpl(MethodImplOptions.NoInlining)] protected override IEnumerable<Toil> MakeNewToils() { yield break; } }
    public class JobDriver_SnowballFight : JobDriver { [MethodImpl(MethodImplOptions.NoInlining)] protected override IEnumerable<Toil> MakeNewToils() { yield break; } }
    public class JobDriver_StrollTogether : JobDriver { [MethodImpl(MethodImplOptions.NoInlining)] protected override IEnumerable<Toil> MakeNewToils() { yield break; } }
    public class JobDriver_SwimTogether : JobDriver { [MethodImpl(MethodImplOptions.NoInlining)] protected override IEnumerable<Toil> MakeNewToils() { yield break; } }
}
