/*
 * Checks that the Rimefeller unmanned patch lets a crude cracker and a refinery keep working
 * beside a console with no operator, and that the settings window saves both toggles. Each
 * production test spawns a console and a building two cells apart and ticks the building directly.
 * It then checks the building's comp and destroys everything it placed, because the map is shared
 * with the rest of the Host collection.
 */
using System;
using System.Linq;
using Rimefeller;
using Rimefeller_UnmannedPatch;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part019_RimefellerUnmannedPatchTests
    {
        private readonly HostFixture host;
        public Part019_RimefellerUnmannedPatchTests(HostFixture host) { this.host = host; }

        /// <summary>Spawns a building of the refinery stand-in beside an unmanned console, ticks it as the host does, and cleans up.</summary>
        private void TickBesideUnmannedConsole(string defName, int ticks, Action<ThingWithComps> check)
        {
            Building_RefineryConsole console = (Building_RefineryConsole)GenSpawn.Spawn(DefDatabase<ThingDef>.GetNamed("RefineryConsole"), new IntVec3(2, 0, 2), host.Map);
            ThingWithComps building = (ThingWithComps)GenSpawn.Spawn(DefDatabase<ThingDef>.GetNamed(defName), new IntVec3(4, 0, 2), host.Map);
            try
            {
                // The console must report unmanned here, or the checks below would not exercise
                // the unmanned case.
                Assert.False(console.Manned);
                for (int i = 0; i < ticks; i++) building.DoTick();
                check(building);
            }
            finally
            {
                // Products such as chemfuel land on the building's cell, so every thing at that
                // position is destroyed, the building included; ToList copies first because
                // Destroy changes the lister.
                foreach (Thing t in host.Map.listerThings.AllThings.Where(t => t.Position == building.Position).ToList()) t.Destroy();
                console.Destroy();
            }
        }

        [Fact]
        public void J1_CrudeCrackerCracksWithNoOneAtTheConsole()
        {
            Assert.NotNull(host.ModOf<HarmonyPatchInit>());
            Assert.True(Log.Has("Message", "[Rimefeller Patch] Patching Rimefeller Crude Cracker..."));
            TickBesideUnmannedConsole("CrudeCracker", 10, cracker =>
            {
                // Stored crude starts at 100, so 10 ticks must remove exactly ten times the
                // per-tick amount; a rate of 2 would leave 80.
                Assert.Equal(CompCrudeCracker.CrackedPerTick * 10, 100f - cracker.GetComp<CompCrudeCracker>().storedCrude);
                Assert.Contains(host.Map.listerThings.AllThings, t => t.def.defName == "Chemfuel" && t.Position == cracker.Position);
            });
        }

        [Fact]
        public void J2_RefineryRefinesWithNoOneAtTheConsole()
        {
            Assert.True(Log.Has("Message", "[Rimefeller Patch] Patching Rimefeller Refiney..."));
            TickBesideUnmannedConsole("Refinery", 5, refinery => Assert.Equal(CompRefinery.RefinedPerTick * 5, refinery.GetComp<CompRefinery>().refined));
        }

        [Fact]
        public void J3_SettingsWindowShowsBothTogglesAndSavesThem()
        {
            HarmonyPatchInit mod = host.ModOf<HarmonyPatchInit>();
            Dialog_ModSettings dialog = HostFixture.Draw(new Dialog_ModSettings(mod));
            Assert.Contains(UnityEngine.GUIRecord.Frame, d => d.text == "RimefellerUnmannedPatchesTitle");
            Assert.Contains(UnityEngine.GUIRecord.Frame, d => d.kind == "CheckboxLabeled" && d.text == "RimefellerCruderCrackerUnmannedPatch");
            HostFixture.Click(dialog, "RimefellerRefineyUnmannedPatch");
            HostFixture.Click(dialog, "CloseButton");
            try
            {
                RimefellerPatchModSettings saved = LoadedModManager.ReadModSettings<RimefellerPatchModSettings>("019_RimefellerUnmannedPatch", nameof(HarmonyPatchInit));
                // Only the refinery toggle was clicked, so it flipped off while the cracker toggle
                // stays on.
                Assert.False(saved.UnmannedRefiney);
                Assert.True(saved.UnmannedCrudeCracker);
            }
            finally
            {
                // Redraws and clicks the same toggle again so the saved refinery setting is on for
                // the other tests.
                HostFixture.Draw(dialog);
                HostFixture.Click(dialog, "RimefellerRefineyUnmannedPatch");
                HostFixture.Click(dialog, "CloseButton");
            }
        }
    }
}
