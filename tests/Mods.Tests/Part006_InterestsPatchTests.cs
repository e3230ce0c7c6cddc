/*
 * For every passion level, AutoPriorities' PassionFactor must return exactly the value of
 * Interests' LearnRateFactor for that passion, which ties the two mods' learning rates together.
 */
using AutoPriorities;
using DInterests;
using RimWorld;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part006_InterestsPatchTests
    {
        public Part006_InterestsPatchTests(HostFixture host) { }

        [Theory]
        [InlineData(Passion.None)]
        [InlineData(Passion.Minor)]
        [InlineData(Passion.Major)]
        public void J1_PassionFactorIsInterestsLearnRate(Passion passion)
        {
            Assert.Equal(InterestBase.LearnRateFactor(passion), new PawnsData().PassionFactor(passion));
        }
    }
}
