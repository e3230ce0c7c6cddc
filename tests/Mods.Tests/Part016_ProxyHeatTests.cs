/*
 * Checks that loading part 016 in the shared host ran SettingsApplier's static constructor, and
 * that the part's load report records no failure.
 */
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part016_ProxyHeatTests
    {
        public Part016_ProxyHeatTests(HostFixture host) { }

        [Fact]
        public void J1_HostRunsSettingsApplierStaticConstructor()
        {
            PartReport report = HostLoader.ReportFor("016");
            Assert.Contains("SettingsApplier", report.startupClasses);
            Assert.False(report.Failed);
        }
    }
}
