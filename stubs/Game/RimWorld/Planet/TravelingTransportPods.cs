// Stand-in for the host game's transport pods in flight (TravelingTransportPods, TransportPodsArrivalAction, ActiveDropPodInfo).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld.Planet
{
    public partial class TravelingTransportPods : WorldObject
    {
        private List<ActiveDropPodInfo> pods = new List<ActiveDropPodInfo>();
        private TransportPodsArrivalAction arrivalAction;
        public int destinationTile = -1;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Arrived()
        {
            // No StillValid check runs before the action, unlike the game's Arrived.
            if (arrivalAction != null) arrivalAction.Arrived(pods, destinationTile);
            else Messages.Message("MessageTransportPodsArrivedAndLost".Translate(), (LookTargets)null, MessageTypeDefOf.NeutralEvent);
        }
    }

    public abstract partial class TransportPodsArrivalAction : IExposable
    {
        public abstract void Arrived(List<ActiveDropPodInfo> pods, int tile);
        public virtual void ExposeData() { }
    }
}

namespace RimWorld
{
    using Verse;

    public partial class ActiveDropPodInfo : IThingHolder
    {
        public ThingOwner innerContainer = new ThingOwner();
        public IThingHolder ParentHolder => null;
    }
}
