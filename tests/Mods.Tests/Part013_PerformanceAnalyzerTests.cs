/*
 * Runs the PerformanceAnalyzer plugin under the host Chainloader, spawns buildings with a chosen
 * per-update work time, runs frames and checks what the patches recorded in
 * PerformanceData.PatchData, keyed by building type name. PatchData is static and shared, so the
 * constructor and Dispose both clear it and Dispose despawns everything Spawn created. Each test
 * therefore starts with empty counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using PerformanceAnalyzer;
using UnityEngine;
using Xunit;

namespace Mods.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which these tests need because they
    /// share the loader and the static PatchData.
    /// </summary>
    [Collection("Host")]
    public class Part013_PerformanceAnalyzerTests : IDisposable
    {
        /// <summary>
        /// Empty subclasses give distinct type names, so each gets its own PatchData entry.
        /// </summary>
        public class Mill013 : BuildingBase { }
        public class Kiln013 : BuildingBase { }

        private readonly List<Component> spawned = new List<Component>();

        public Part013_PerformanceAnalyzerTests(HostFixture host)
        {
            Chainloader.Start();
            PerformanceData.PatchData.Clear();
        }

        public void Dispose()
        {
            foreach (Component c in spawned) Chainloader.Despawn(c);
            PerformanceData.PatchData.Clear();
        }

        /// <summary>
        /// workMs is set only on BuildingBase or FishFarmingPool and other components ignore it;
        /// every spawn is recorded for Dispose.
        /// </summary>
        private T Spawn<T>(double workMs = 0) where T : Component, new()
        {
            T c = Chainloader.Spawn<T>(typeof(T).Name);
            if (c is BuildingBase b) b.workMs = workMs;
            if (c is FishFarmingPool p) p.workMs = workMs;
            spawned.Add(c);
            return c;
        }

        /// <summary>Whether the overlay shows now: one plain frame, then what it drew.</summary>
        private static bool OverlayShown() { Chainloader.RunFrame(); return Chainloader.Drawn.Count > 0; }

        [Fact]
        public void Start_LoaderCreatesPluginWhoseAwakeAppliesPatches()
        {
            PluginReport r = Chainloader.Plugins.Single(p => p.type == typeof(PerformanceAnalyzer.PerformanceAnalyzer));
            Assert.False(r.Failed);
            Assert.Equal(MyPluginInfo.PLUGIN_GUID, r.GUID);
            Assert.NotNull(Chainloader.ManagerObject.GetComponent<PerformanceAnalyzer.PerformanceAnalyzer>());
            Assert.Equal(5, r.patches); // two on PostUpdate, two on FishFarmingPool.Update, one on SwitchState
        }

        [Fact]
        public void J1_StateChangesCountedPerBuildingType()
        {
            Mill013 mill = Spawn<Mill013>();
            Kiln013 kiln = Spawn<Kiln013>();
            // Each SwitchState call counts as one change for the building's type, whatever the
            // target state, so the mill gets 2 and the kiln 1.
            mill.SwitchState(EBuildingState.Working);
            mill.SwitchState(EBuildingState.Idle);
            kiln.SwitchState(EBuildingState.Disabled);

            Assert.Equal(2, PerformanceData.PatchData[nameof(Mill013)].Changes);
            Assert.Equal(1, PerformanceData.PatchData[nameof(Kiln013)].Changes);
            Assert.Equal(EBuildingState.Idle, mill.State);
        }

        [Fact]
        public void J2_PostUpdateTimeSummedPerTypeWithZeroedInstanceEntries()
        {
            // Two mills doing 1 ms each over two frames give a lower bound of 2 × 2 × 1 = 4 ms on
            // the summed type runtime.
            Mill013 a = Spawn<Mill013>(1), b = Spawn<Mill013>(1);
            Chainloader.RunFrame();
            Chainloader.RunFrame();

            TypePatchInformation info = PerformanceData.PatchData[nameof(Mill013)];
            Assert.True(info.Runtime >= 4 * a.workMs, $"runtime {info.Runtime}");
            Assert.Equal(0, info.Changes);
            Assert.Equal(new[] { a.GetInstanceID(), b.GetInstanceID() }.OrderBy(i => i), info.BuildingToStateMap.Keys.OrderBy(i => i));
            // PostUpdate time goes only to the type total, so the per-instance entries exist but
            // keep a RenderedCount of 0.
            Assert.All(info.BuildingToStateMap.Values, s => Assert.Equal(0, s.RenderedCount));
        }

        [Fact]
        public void J3_FishFarmingPoolUpdatesTimedPerPool()
        {
            FishFarmingPool a = Spawn<FishFarmingPool>(1), b = Spawn<FishFarmingPool>(0);
            for (int i = 0; i < 3; i++) Chainloader.RunFrame();

            TypePatchInformation info = PerformanceData.PatchData[nameof(FishFarmingPool)];
            // Each pool gets its own entry, with one render counted and timed per frame.
            PatchState sa = info.BuildingToStateMap[a.GetInstanceID()], sb = info.BuildingToStateMap[b.GetInstanceID()];
            Assert.Equal(3, sa.RenderedCount);
            Assert.Equal(3, sb.RenderedCount);
            Assert.True(sa.Runtime >= 3 * a.workMs && sa.Runtime > sb.Runtime, $"{sa.Runtime} vs {sb.Runtime}");
            // The type runtime must equal the sum of the two pools' runtimes to 6 decimal places.
            Assert.Equal(sa.Runtime + sb.Runtime, info.Runtime, 6);
        }

        [Fact]
        public void J4_PageUpTogglesOverlayListingTypesByRuntime()
        {
            // Overlay visibility can carry over from an earlier test, so hide it first if it
            // shows.
            if (OverlayShown()) Chainloader.RunFrame(KeyCode.PageUp);
            Assert.False(OverlayShown());
            Spawn<Mill013>(0);
            Spawn<Kiln013>(2).SwitchState(EBuildingState.Working);

            Chainloader.RunFrame(KeyCode.PageUp);
            List<string> lines = Chainloader.Drawn;
            Assert.Equal(2, lines.Count);
            // Lines are "Type: runtime - changes" and sorted by runtime, so the 2 ms kiln with one
            // change comes before the 0 ms mill.
            Assert.StartsWith($"{nameof(Kiln013)}: {PerformanceData.PatchData[nameof(Kiln013)].Runtime} - 1", lines[0]);
            Assert.StartsWith(nameof(Mill013) + ": ", lines[1]);
            Assert.True(GUIRecord.Texts.ElementAt(1).rect.y >= GUIRecord.Texts.ElementAt(0).rect.yMax);
            Assert.True(OverlayShown());

            // A second PageUp hides the overlay again, so nothing is drawn.
            Chainloader.RunFrame(KeyCode.PageUp);
            Assert.Empty(Chainloader.Drawn);
        }
    }
}
