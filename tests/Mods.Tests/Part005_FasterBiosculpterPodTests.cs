/*
 * Biotuning in the faster biosculpter pod is tested here. Setting an owner starts a countdown
 * equal to the configured days times 60000 ticks. Setting the same owner again leaves the
 * countdown and auto age reversal untouched. A new owner moves the pod between lists in the static
 * per-pawn cache and turns auto age reversal off. NewPod makes an unspawned pod, and Field reads
 * private fields through Harmony's Traverse.
 */
using System.Collections.Generic;
using FasterBiosculpterPod;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part005_FasterBiosculpterPodTests
    {
        private readonly HostFixture host;
        public Part005_FasterBiosculpterPodTests(HostFixture host) { this.host = host; }

        private static CompBiosculpterPod NewPod() =>
            ((ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("BiosculpterPod"))).GetComp<CompBiosculpterPod>();

        private static T Field<T>(CompBiosculpterPod pod, string name) => Traverse.Create(pod).Field<T>(name).Value;

        [Fact]
        public void J1_BiotuningSetsCountdownToConfiguredDays()
        {
            Assert.NotNull(host.ModOf<FasterBiosculpterPod_Mod>());
            CompBiosculpterPod pod = NewPod();
            pod.SetBiotuned(host.Colonist("Alice"));
            Assert.Same(host.Colonist("Alice"), pod.BiotunedTo);
            // The days are converted at 60000 ticks per day and truncated by the int cast; for
            // example, 1.5 days gives 90000 ticks.
            Assert.Equal((int)(FasterBiosculpterPod_Mod.settings.BiotuningDurationDays * 60000), Field<int>(pod, "biotunedCountdownTicks"));
        }

        [Fact]
        public void SameOwnerKeepsCountdown_NewOwnerMovesPodAndStopsAutoAgeReversal()
        {
            CompBiosculpterPod pod = NewPod();
            Pawn alice = host.Colonist("Alice"), bob = host.Colonist("Bob");
            pod.SetBiotuned(alice);
            // Setting distinctive values makes any reset visible: the countdown is 123 and auto
            // age reversal is on.
            Traverse.Create(pod).Field("biotunedCountdownTicks").SetValue(123);
            Traverse.Create(pod).Field("autoAgeReversal").SetValue(true);
            pod.SetBiotuned(alice);
            Assert.Equal(123, Field<int>(pod, "biotunedCountdownTicks"));
            Assert.True(Field<bool>(pod, "autoAgeReversal"));
            // The cache is a static dictionary shared by all pods, mapping each pawn to the pods
            // biotuned to it.
            var cache = (Dictionary<Pawn, List<CompBiosculpterPod>>)AccessTools.Field(typeof(CompBiosculpterPod), "cachedBiotunedPods").GetValue(null);
            Assert.Single(cache[alice], pod);

            pod.SetBiotuned(bob);
            Assert.False(Field<bool>(pod, "autoAgeReversal"));
            Assert.DoesNotContain(pod, cache[alice]);
            Assert.Contains(pod, cache[bob]);
            // The countdown restarts at 60000 ticks for the new owner instead of keeping 123.
            Assert.Equal(60000, Field<int>(pod, "biotunedCountdownTicks"));

            // Setting a null owner clears BiotunedTo and removes the pod from the previous owner's
            // cache list.
            pod.SetBiotuned(null);
            Assert.DoesNotContain(pod, cache[bob]);
            Assert.Null(pod.BiotunedTo);
        }
    }
}
