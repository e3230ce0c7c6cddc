// Stand-in for the host game's TransportPodsArrivalAction_GiveGift: pods landing as a gift to a settlement.
using System.Collections.Generic;
using RimWorld.Planet;

namespace RimWorld.Planet
{
    public partial class TransportPodsArrivalAction_GiveGift : TransportPodsArrivalAction
    {
        private Settlement settlement;
        public TransportPodsArrivalAction_GiveGift() { }
        public TransportPodsArrivalAction_GiveGift(Settlement settlement) { this.settlement = settlement; }
        /// <summary>
        /// Arrived does nothing in this stub, unlike RimWorld, where the landed pods' contents are
        /// given to the settlement as a gift.
        /// </summary>
        public override void Arrived(List<ActiveDropPodInfo> pods, int tile) { }
    }

    public static partial class CaravanArrivalActionUtility
    {
        public static System.Collections.Generic.IEnumerable<Verse.FloatMenuOption> GetFloatMenuOptions<T>(System.Func<FloatMenuAcceptanceReport> acceptanceReportGetter, System.Func<T> arrivalActionGetter, string label, Caravan caravan, int pathDestination, WorldObject revalidateWorldClickTarget, System.Action<System.Action> confirmActionProxy = null) where T : CaravanArrivalAction
        {
            if (!acceptanceReportGetter().Accepted) yield break;
            yield return new Verse.FloatMenuOption(label, delegate { caravan.arrivalAction = arrivalActionGetter(); });
        }
    }
}
