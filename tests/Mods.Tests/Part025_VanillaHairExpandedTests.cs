/*
 * Checks that the host fills VanillaHairExpanded's SculptingSpeed stat reference with the def
 * named SculptingSpeed.
 */
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part025_VanillaHairExpandedTests
    {
        public Part025_VanillaHairExpandedTests(HostFixture host) { }

        [Fact]
        public void J1_HostBindsSculptingSpeedStat()
        {
            Assert.NotNull(VanillaHairExpanded.StatDefOf.SculptingSpeed);
            Assert.Equal("SculptingSpeed", VanillaHairExpanded.StatDefOf.SculptingSpeed.defName);
        }
    }
}
