/*
 * Checks that a spawned random weapon crate turns, within one tick, into a primary weapon tagged
 * RRO_RandomOutcome at the crate's quality, and that a crate with no map stays a crate.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part021_RROTests
    {
        private const string Tag = "RRO_RandomOutcome";
        private readonly HostFixture host;
        public Part021_RROTests(HostFixture host) { this.host = host; }

        private static Thing MakeCrate(QualityCategory quality)
        {
            Thing crate = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("RRO_RandomWeaponCrate"));
            crate.TryGetComp<CompQuality>().SetQuality(quality, ArtGenerationContext.Colony);
            return crate;
        }

        [Fact]
        public void J1_CrateBecomesRandomTaggedWeaponKeepingQuality()
        {
            // The cell must hold nothing else, since Single below expects exactly the weapon
            // there.
            IntVec3 cell = host.Map.Center + new IntVec3(-12, 0, -12);
            Thing crate = GenSpawn.Spawn(MakeCrate(QualityCategory.Excellent), cell, host.Map);

            Find.TickManager.DoTicks(1);

            Assert.True(crate.Destroyed);
            Thing weapon = host.Map.thingGrid.ThingsListAt(cell).Single();
            Assert.Equal(EquipmentType.Primary, weapon.def.equipmentType);
            Assert.Contains(Tag, weapon.def.weaponTags);
            Assert.True(weapon.TryGetQuality(out QualityCategory qc));
            Assert.Equal(QualityCategory.Excellent, qc);
            weapon.Destroy();
        }

        [Fact]
        public void J1_CrateOffMapStaysACrate()
        {
            Thing crate = MakeCrate(QualityCategory.Normal);

            // Ticks each comp by hand, because an unspawned crate gets no ticks; with no map the
            // conversion must do nothing.
            foreach (ThingComp comp in ((ThingWithComps)crate).AllComps) comp.CompTick();

            Assert.False(crate.Destroyed);
        }
    }
}
