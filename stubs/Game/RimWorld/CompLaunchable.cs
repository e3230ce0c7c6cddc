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
        /// <summary>The pod's own load (one pod to a group).</summary>
        public List<CompTransporter> TransportersInGroup => parent.AllComps.OfType<CompTransporter>().ToList();
        /// <summary>A plain drop on the tile, whose contents are lost.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<FloatMenuOption> GetTransportPodsFloatMenuOptionsAt(int tile)
        {
            yield return new FloatMenuOption("TransportPodsContentsWillBeLost".Translate(), delegate { TryLaunch(tile, null); });
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TryLaunch(int destinationTile, TransportPodsArrivalAction arrivalAction) { }
    }
}
