// Stand-in for the shuttle mod's incoming-flight controller: an arrival at a settlement costs goodwill and counts as an attack.
using System.Runtime.CompilerServices;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace SRTS
{
    public class WorldComponent_SRTSIncomingController
    {
        public const int GoodwillLossOnArrival = -50;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Arrive(MapParent target)
        {
            TaggedString letterText = "";
            Faction.OfPlayer.TryAffectGoodwillWith(target.Faction, GoodwillLossOnArrival);
            SettlementUtility.AffectRelationsOnAttacked(target, ref letterText);
        }
    }
}
