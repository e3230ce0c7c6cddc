/*
 * DBH Expanded's claimable toilet, basin and bath are checked here: each draws a missing-pipes
 * overlay when it is player-owned and has a broken pipe, and the bath also draws its water layers
 * and its bather. Spawn puts each fixture on the shared host map, owned by the player with a
 * broken pipe, and records it so Dispose can destroy it after the test. DrawnBy resets the static
 * draw recorders, draws the thing and returns a snapshot. AssertOverlay checks the overlay's
 * material, mesh and position and the log line the postfix writes. Between draws, tests change
 * pipe, blockage and faction state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBH_Expanded;
using DubsBadHygiene;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part003_DBHExpandedTests : IDisposable
    {
        private readonly HostFixture host;
        /// <summary>
        /// Holds every fixture this test instance spawned, so Dispose can destroy them and the
        /// shared map is cleared for later tests.
        /// </summary>
        private readonly List<Thing> spawned = new List<Thing>();

        public Part003_DBHExpandedTests(HostFixture host) { this.host = host; }

        public void Dispose() { foreach (Thing t in spawned) t.Destroy(); }

        /// <summary>Spawns the def's fixture as the host does, player-owned, with a broken pipe.</summary>
        private T Spawn<T>(string defName, int x) where T : Building_AssignableFixture
        {
            // Each test passes its own x (3, 4, 6, 8 or 10), so the fixtures sit in separate cells
            // along z = 5.
            T t = (T)GenSpawn.Spawn(DefDatabase<ThingDef>.GetNamed(defName), new IntVec3(x, 0, 5), host.Map);
            t.SetFaction(Faction.OfPlayer);
            t.brokenPipe = true;
            spawned.Add(t);
            return t;
        }

        private static List<(Mesh mesh, Vector3 position, Quaternion rotation, Material material)> DrawnBy(Thing t)
        {
            // Both recorders are static and keep adding entries, so they are cleared first;
            // otherwise draws from earlier tests would show up in the result.
            Graphics.Drawn.Clear();
            DubUtils.RenderedPawns.Clear();
            t.Draw();
            // The snapshot is a copy, so later draws into Graphics.Drawn leave the returned list
            // unchanged.
            return Graphics.Drawn.ToList();
        }

        private static void AssertOverlay(Thing t, List<(Mesh mesh, Vector3 position, Quaternion rotation, Material material)> drawn)
        {
            Assert.Contains(drawn, d => d.material == GraphicsCache.MissingPipes && d.mesh == MeshPool.plane08 && d.position == t.DrawPos);
            // The label is appended to the message with no separator.
            Assert.True(Log.Has("Message", "Building_AssignableFixture_Postfix was applied" + t.Label));
        }

        [Fact]
        public void J1_ToiletPulsesMissingPipesOverlay()
        {
            var toilet = Spawn<Building_ClaimableToilet>("DBHE_ClaimableToilet", 3);
            Assert.NotNull(toilet.pipe);
            AssertOverlay(toilet, DrawnBy(toilet));
        }

        [Fact]
        public void J1_NoOverlayWhenPipeFineBlockedOrNotPlayers()
        {
            var toilet = Spawn<Building_ClaimableToilet>("DBHE_ClaimableToilet", 4);
            toilet.brokenPipe = false;
            // Each of the three checks changes one condition and leaves the others as they were: a
            // fine pipe, a blocked fixture, and a fixture with no faction each suppress the
            // overlay.
            Assert.Empty(DrawnBy(toilet));

            // The broken pipe is restored so that the blockage is the only thing that suppresses
            // the overlay.
            toilet.brokenPipe = true;
            toilet.blockageComp.blocked = true;
            Assert.Empty(DrawnBy(toilet));

            toilet.blockageComp.blocked = false;
            toilet.SetFaction(null);
            Assert.Empty(DrawnBy(toilet));
        }

        [Fact]
        public void J2_BasinWithoutBlockageCompPulsesOverlay()
        {
            var basin = Spawn<Building_ClaimableBasin>("DBHE_ClaimableBasin", 6);
            // The basin has no blockage comp, so its overlay must not depend on one.
            Assert.Null(basin.blockageComp);
            AssertOverlay(basin, DrawnBy(basin));

            // Turning DrawBrokenPipe off suppresses the overlay even though brokenPipe is still
            // true.
            basin.DrawBrokenPipe = false;
            Assert.Empty(DrawnBy(basin));
        }

        [Fact]
        public void J3_BathDrawsOverlayWaterLayersAndBather()
        {
            var bath = Spawn<Building_ClaimableBath>("DBHE_ClaimableBath", 8);
            bath.waterLevel = 0.5f;
            bath.occupant = host.Colonist("Alice");

            var drawn = DrawnBy(bath);
            AssertOverlay(bath, drawn);
            string path = bath.Graphic.path;
            var over = drawn.Single(d => d.material.name == path + "Over");
            var water = drawn.Single(d => d.material.name == path + "Water");
            // The Over layer is drawn WaterOffset above the bath's draw height, and the water
            // layer 0.01 below the Over layer; both are compared to five decimal places.
            Assert.Equal(bath.DrawPos.y + bath.WaterOffset, over.position.y, 5);
            Assert.Equal(over.position.y - 0.01f, water.position.y, 5);
            // The water level becomes the water material's alpha, so a level of 0.5 gives an alpha
            // of 0.5.
            Assert.Equal(bath.waterLevel, water.material.color.a);
            Assert.Equal(ShaderDatabase.Transparent, water.material.shader);
            Assert.Equal(bath.occupant, DubUtils.RenderedPawns.Single().pawn);
            Assert.Equal(bath.DrawPos, DubUtils.RenderedPawns.Single().loc);
        }

        [Fact]
        public void J3_EmptyBathWithFinePipeDrawsNothing()
        {
            var bath = Spawn<Building_ClaimableBath>("DBHE_ClaimableBath", 10);
            bath.brokenPipe = false;
            // With the pipe fine and the water level left unset, no mesh is drawn and no pawn is
            // rendered.
            Assert.Empty(DrawnBy(bath));
            Assert.Empty(DubUtils.RenderedPawns);
        }
    }
}
