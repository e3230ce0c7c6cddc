// Stand-in for the host game's CompLaunchable: a launchable transport pod.
using Verse.AI;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using Verse;

namespace RimWorld
{
    public partial class CompLaunchable : ThingComp
    {
        public List<CompTransporter> TransportersInGroup => new List<CompTransporter>();
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<FloatMenuOption> GetTransportPodsFloatMenuOptionsAt(int tile) { yield break; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TryLaunch(int destinationTile, TransportPodsArrivalAction arrivalAction) { }
    }
}
