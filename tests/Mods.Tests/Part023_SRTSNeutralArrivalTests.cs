/*
 * Checks that an SRTS arrival at a settlement leaves goodwill and hostility with its faction
 * unchanged, while the same goodwill and relations calls made outside the arrival still apply.
 * Each test adds a fresh faction, so one test's result cannot carry into the other.
 */
using RimWorld;
using RimWorld.Planet;
using SRTS;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part023_SRTSNeutralArrivalTests
    {
        public Part023_SRTSNeutralArrivalTests(HostFixture host) { }

        private static Settlement NewSettlement()
        {
            Faction faction = new Faction { def = new FactionDef { defName = "TestOutlanders" }, Name = "Outlanders" };
            Find.FactionManager.Add(faction);
            Settlement s = new Settlement();
            s.SetFaction(faction);
            return s;
        }

        [Fact]
        public void J1_GoodwillChangeSkippedOnlyFromSRTSController()
        {
            Settlement target = NewSettlement();
            Faction other = target.Faction;
            new WorldComponent_SRTSIncomingController().Arrive(target);
            // Goodwill is still 0 after the arrival; the direct call next must then move it by the
            // full -30.
            Assert.Equal(0, Faction.OfPlayer.GoodwillWith(other));
            Assert.True(Faction.OfPlayer.TryAffectGoodwillWith(other, -30));
            Assert.Equal(-30, Faction.OfPlayer.GoodwillWith(other));
        }

        [Fact]
        public void J2_SettlementHostilitySkippedOnlyFromSRTSController()
        {
            Settlement target = NewSettlement();
            new WorldComponent_SRTSIncomingController().Arrive(target);
            Assert.False(target.Faction.HostileTo(Faction.OfPlayer));
            TaggedString letter = "";
            // Called directly rather than through the controller, so the normal attack response
            // must make the faction hostile.
            SettlementUtility.AffectRelationsOnAttacked(target, ref letter);
            Assert.True(target.Faction.HostileTo(Faction.OfPlayer));
        }
    }
}
