/*
 * Tests part 002 on the shared host game: its load report, the Forge settings window and hub tabs,
 * explosions swapped for blast effects, effect runners, forged sparks with payloads, emitters on
 * buildings and fires, the sky tint, the humidifier's menu entry and the reload of effect defs.
 * The map, its things and effect queues, the static BlastSet settings and the sound and message
 * logs carry over between tests. So counts are taken relative to a value read first, changed
 * settings are put back, and most tests end with CleanUp or ClearSparks. ActionManager's private
 * runner lists are read by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Blues;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace Mods.Tests
{
    /// <summary>
    /// Joins the Host collection, so xunit builds HostFixture once, passes it to the constructor,
    /// and does not run these tests in parallel with other tests of that collection.
    /// </summary>
    [Collection("Host")]
    public class Part002_BluesTests
    {
        private readonly HostFixture host;
        /// <summary>
        /// Counts ExposeData calls, so J2 can see that closing the settings dialog wrote the
        /// settings object passed to ForgeHub.Register.
        /// </summary>
        private class HubSettings : ModSettings { public int saves; public override void ExposeData() { saves++; } }
        public Part002_BluesTests(HostFixture host) { this.host = host; }

        private Map Map => host.Map;
        private ActionManager Actions => Map.GetComponent<ActionManager>();
        /// <summary>
        /// This is the map's fleck system for forged sparks; when the fleck manager has none it is
        /// null, which SparkCount reads as 0 and ClearSparks skips.
        /// </summary>
        private FleckSystemForged Sparks => Map.flecks.SystemOf<FleckSystemForged>();
        private int SparkCount => Sparks?.Count ?? 0;
        /// <summary>
        /// Empties the spark list, so a later SparkCount sees only sparks made after this call.
        /// </summary>
        private void ClearSparks() => Sparks?.flecks.Clear();
        private static SingleTakeDef Take(string name) => DefDatabase<SingleTakeDef>.GetNamed(name);
        /// <summary>
        /// Reads a private List&lt;EffectRunner&gt; field of the map's ActionManager by name; the
        /// tests use runningEffects and effectsToAdd, and a name with no such field makes GetField
        /// return null, so the GetValue call throws NullReferenceException.
        /// </summary>
        private List<EffectRunner> Effects(string field) =>
            (List<EffectRunner>)typeof(ActionManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Actions);

        private Thing Spawn(string defName, IntVec3 cell) => GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName)), cell, Map);

        /// <summary>
        /// Spawns an explosion thing with a 9-cell radius and starts it at once; tests then read
        /// doVisualEffects, which stays true when the explosion keeps its vanilla visuals.
        /// </summary>
        private Explosion Explode(DamageDef damage, IntVec3 cell)
        {
            Explosion e = (Explosion)Spawn("Explosion", cell);
            e.damType = damage;
            e.radius = 9f;
            e.StartExplosion(null, null);
            return e;
        }

        /// <summary>
        /// Undoes what the tests leave on the shared map: projectiles, explosions and fires are
        /// destroyed, every active game condition ends, every running or queued runner is killed
        /// and an open FloatMenu closes. The things and conditions are copied with ToList first, so
        /// destroying or ending them does not change the collection being enumerated.
        /// </summary>
        private void CleanUp()
        {
            foreach (Thing t in Map.listerThings.AllThings.Where(t => t is Projectile || t is Explosion || t is Fire).ToList()) t.Destroy();
            foreach (GameCondition c in Map.gameConditionManager.ActiveConditions.ToList()) c.End();
            foreach (EffectRunner e in Effects("runningEffects").Concat(Effects("effectsToAdd"))) e.Kill();
            Find.WindowStack.TryRemove(typeof(FloatMenu));
        }

        /// <summary>
        /// Opens the Forge settings dialog, draws one frame and clicks the ForgeTab control, so the
        /// tab's controls are recorded for GUIRecord.Find and Click.
        /// </summary>
        private Dialog_ModSettings OpenSettings()
        {
            Dialog_ModSettings dialog = HostFixture.Draw(new Dialog_ModSettings(host.ModOf<Forge>()));
            HostFixture.Click(dialog, "ForgeTab");
            return dialog;
        }

        [Fact]
        public void Start_HostLoadsForgeWithItsPatchesAndMapComponent()
        {
            // The report must count exactly four patches for this part, so this number has to
            // change with each patch added to or removed from it.
            PartReport report = HostLoader.ReportFor("002");
            Assert.False(report.Failed);
            Assert.Contains("Forge", report.modClasses);
            Assert.Contains("ForgeInit", report.startupClasses);
            Assert.Contains("ActionManager", report.components);
            Assert.Equal(4, report.patches);
        }

        [Fact]
        public void J1_SettingsWindowShowsTabsAndSavesOnClose()
        {
            // Kept to check that the two clicks on the wildfire toggle below leave the shared
            // setting as it was.
            bool doWild = BlastSet.doWild;
            Dialog_ModSettings dialog = OpenSettings();
            Assert.NotNull(GUIRecord.Find("BluesPatchExplosions"));

            HostFixture.Click(dialog, "BluesEmbersTab");
            Assert.NotNull(GUIRecord.Find("BluesEmbersBuildings"));
            // Each click flips doWild at once, before the dialog closes; the second click flips it
            // back.
            HostFixture.Click(dialog, "BluesEmbersWildfire");
            Assert.Equal(!doWild, BlastSet.doWild);
            HostFixture.Click(dialog, "BluesEmbersWildfire");
            HostFixture.Click(dialog, "ForgeTab");
            // Closing the dialog writes the settings file and logs the reload message that is
            // checked below.
            HostFixture.Click(dialog, "CloseButton");

            Assert.Equal(doWild, BlastSet.doWild);
            Assert.True(System.IO.File.Exists(LoadedModManager.GetSettingsFilename("002_Blues", nameof(Forge))));
            Assert.True(Log.Has("Message", "[Forge] Reloaded"));
        }

        [Fact]
        public void J2_HubPageBecomesTabAndReRegisteringMovesItLast()
        {
            Rect? drawnIn = null;
            // Each page registered with ForgeHub becomes a tab of the settings dialog; drawnIn
            // records the rect handed to the first page's draw callback when its tab is shown.
            ForgeHub.Register("test.hub", "TestHubTab", r => drawnIn = r);
            HubSettings settings = new HubSettings();
            ForgeHub.Register("test.hub.second", "TestHubSecond", r => { }, settings);
            // The finally removes both test pages, so later settings windows show only the part's
            // own tabs.
            try
            {
                Dialog_ModSettings dialog = OpenSettings();
                HostFixture.Click(dialog, "TestHubTab");
                Assert.NotNull(drawnIn);

                // Registering an id that already exists replaces that page and moves it to the end
                // of ForgeHub.pages, so exactly one test.hub page remains and it is the last one.
                ForgeHub.Register("test.hub", "TestHubRenamed", r => { });
                Assert.Equal("test.hub", ForgeHub.pages.Last().id);
                Assert.Single(ForgeHub.pages, p => p.id == "test.hub");
                // Drawing again records the tab under its new label.
                HostFixture.Draw(dialog);
                Assert.NotNull(GUIRecord.Find("TestHubRenamed"));
                // Closing saves the settings object given with the second page, which raises
                // HubSettings.saves.
                dialog.Close(false);
                Assert.True(settings.saves > 0);
            }
            finally { ForgeHub.pages.RemoveAll(p => p.id.StartsWith("test.hub")); }
        }

        [Fact]
        public void J3_BombExplosionPlaysBlastInsteadOfVanillaVisuals()
        {
            // Waits past BlastSet.oneAtEvery ticks, so a blast from an earlier test cannot hold
            // this explosion back; the sounds are counted relative to those already in
            // SoundDef.Played.
            Find.TickManager.DoTicks(BlastSet.oneAtEvery + 1);
            int booms = SoundDef.Played.Count(s => s.defName == "BluesBlastBoom");

            Explosion explosion = Explode(DamageDefOf.Bomb, Map.Center);
            // One tick lets the queued blast effect run and play its sound.
            Find.TickManager.DoTicks(1);

            Assert.False(explosion.doVisualEffects);
            Assert.Equal(booms + 1, SoundDef.Played.Count(s => s.defName == "BluesBlastBoom"));
            CleanUp();
        }

        [Fact]
        public void J3_ExplosionSkippedOutOfViewTooSoonOrWithoutMatch()
        {
            Find.TickManager.DoTicks(BlastSet.oneAtEvery + 1);
            // A 5 by 5 view in the map's corner does not contain the centre, so the explosion
            // keeps its vanilla visuals; the finally restores a view of the whole map.
            Find.CameraDriver.CurrentViewRect = new CellRect(0, 0, 5, 5);
            try { Assert.True(Explode(DamageDefOf.Bomb, Map.Center).doVisualEffects); }
            finally { Find.CameraDriver.CurrentViewRect = new CellRect(0, 0, Map.Size.x, Map.Size.z); }

            int queued = Effects("effectsToAdd").Count;
            // This bomb is in view and past the throttle, so the blast replaces the vanilla
            // visuals and one runner is queued.
            Assert.False(Explode(DamageDefOf.Bomb, Map.Center).doVisualEffects);
            Assert.Equal(queued + 1, Effects("effectsToAdd").Count);
            // A second bomb with no tick in between falls within oneAtEvery ticks of the first, so
            // it keeps its vanilla visuals and queues nothing.
            Assert.True(Explode(DamageDefOf.Bomb, Map.Center).doVisualEffects);
            Assert.Equal(queued + 1, Effects("effectsToAdd").Count);

            // These ticks clear the throttle and also move the queued runner out of effectsToAdd,
            // which is why that list is empty below; Flame damage has no blast to play, so that
            // explosion keeps its vanilla visuals.
            Find.TickManager.DoTicks(BlastSet.oneAtEvery + 1);
            Assert.False(Explode(DamageDefOf.Flame, Map.Center).doVisualEffects);
            Assert.Empty(Effects("effectsToAdd"));
            CleanUp();
        }

        [Fact]
        public void J4_OneShotRunsUntilItsDurationAndAttachedLoopsWhileSpawned()
        {
            SingleTakeDef sprinkles = Take("FireSprinkles");
            // A runner created at a position joins runningEffects after a tick, so the test takes
            // the last running runner after one tick.
            EffectRunner.CreateAt(Map.Center.ToVector3Shifted(), Map, sprinkles);
            Find.TickManager.DoTicks(1);
            EffectRunner oneShot = Effects("runningEffects").Last();
            Assert.False(oneShot.IsDestroyed);
            // A one-shot runner ends once it has run for its SingleTakeDef's Duration, and it is
            // then removed from the running list.
            Find.TickManager.DoTicks(sprinkles.Duration + 1);
            Assert.True(oneShot.IsDestroyed);
            Assert.DoesNotContain(oneShot, Effects("runningEffects"));

            Thing humidifier = Spawn("BluesHumidifier", Map.Center + new IntVec3(-8, 0, 0));
            // The attached runner is ticked by hand here: through three times the effect's
            // duration it keeps looping while the humidifier stays spawned, and the first tick
            // after the humidifier is destroyed ends it.
            EffectRunner attached = EffectRunner.CreateAttached(humidifier, sprinkles);
            for (int i = 0; i < sprinkles.Duration * 3; i++) attached.Tick();
            Assert.False(attached.IsDestroyed);
            humidifier.Destroy();
            attached.Tick();
            Assert.True(attached.IsDestroyed);
            CleanUp();
        }

        [Fact]
        public void J4_RunnerOfAnUnresolvedEffectStopsAndLogs()
        {
            Thing humidifier = Spawn("BluesHumidifier", Map.Center + new IntVec3(-10, 0, 4));
            // This SingleTakeDef is made in code and never resolved, so its first tick fails
            // inside the runner, which destroys itself and logs the error rather than letting the
            // exception escape Tick.
            EffectRunner runner = EffectRunner.CreateAttached(humidifier, new SingleTakeDef { defName = "TestUnresolvedTake" });

            runner.Tick();

            Assert.True(runner.IsDestroyed);
            Assert.True(Log.Has("Error", "[Forge] Effect stopped due to exception!"));
            humidifier.Destroy();
        }

        [Fact]
        public void J5_EffectPlaysItsSoundAndLaunchesItsShots()
        {
            int booms = SoundDef.Played.Count(s => s.defName == "BluesBlastBoom");

            // One tick later the bomb blast effect has played BluesBlastBoom once and launched
            // BluesEmber projectiles, each carrying the IntendedTarget hit flag.
            EffectRunner.CreateAt(Map.Center.ToVector3Shifted(), Map, Take("BluesBombBlast"));
            Find.TickManager.DoTicks(1);

            Assert.Equal(booms + 1, SoundDef.Played.Count(s => s.defName == "BluesBlastBoom"));
            List<Projectile> shots = Map.listerThings.AllThings.OfType<Projectile>().Where(p => p.def.defName == "BluesEmber").ToList();
            Assert.NotEmpty(shots);
            Assert.All(shots, p => Assert.True(p.HitFlags.HasFlag(ProjectileHitFlags.IntendedTarget)));
            CleanUp();
        }

        [Fact]
        public void J6_ForgedFleckTakesPayloadAndBurnerIgnitesWhereItStops()
        {
            // The spark starts in cell (10, 10) with velocity angle 90; the asserts below expect
            // it to land east of x 10 in the same row, z 10.
            FleckCreationData data = new FleckCreationData
            {
                def = DefDatabase<FleckDef>.GetNamed("BluesSpark"), spawnPosition = new Vector3(10.5f, 0f, 10.5f),
                velocitySpeed = 2f, velocityAngle = 90f, airTimeLeft = 0.5f, scale = 1f, instanceColor = Color.white
            };
            ForgedFleckPayload payload = new ForgedFleckPayload { burner = 100f };
            int before = SparkCount;

            // HasPayload, a static flag of FleckSystemForged, is false again once the new fleck
            // has taken the payload; a burner payload makes the spark start a fire where it stops.
            FleckManExtension.CreateForgedFleck(Map.flecks, data, in payload);
            Assert.Equal(before + 1, SparkCount);
            Assert.False(FleckSystemForged.HasPayload);
            // Forty fleck ticks are enough for the spark to come to rest; Single below also
            // requires that earlier tests left no other fire on the map.
            for (int i = 0; i < 40; i++) Map.flecks.FleckManagerTick();

            Fire fire = Map.listerThings.AllThings.OfType<Fire>().Single();
            Assert.Equal(10, fire.Position.z);
            Assert.True(fire.Position.x > 10);
            CleanUp();
        }

        [Fact]
        public void J6_SparkStopsAtAWall()
        {
            Thing wall = Spawn("Wall", new IntVec3(14, 0, 10));
            ClearSparks();
            FleckCreationData data = new FleckCreationData
            {
                def = DefDatabase<FleckDef>.GetNamed("BluesSpark"), spawnPosition = new Vector3(12.5f, 0f, 10.5f),
                velocitySpeed = 4f, velocityAngle = 90f, airTimeLeft = 1.5f, scale = 1f, instanceColor = Color.white
            };
            // collision 1 makes the spark stop at a blocking cell; the wall sits at x 14, in the
            // second cell east of the start.
            ForgedFleckPayload payload = new ForgedFleckPayload { collision = 1 };

            FleckManExtension.CreateForgedFleck(Map.flecks, data, in payload);
            for (int i = 0; i < 30; i++) Map.flecks.FleckManagerTick();

            float x = Sparks.flecks.Single().GetPosition().x;
            // An x from 13 to 14 lies in cell 13, the last cell before the wall.
            Assert.InRange(x, 13f, 14f);
            wall.Destroy();
            ClearSparks();
        }

        [Fact]
        public void J7_EmitterPlaysWhileSpawnedAndRegistersItself()
        {
            ClearSparks();
            Thing humidifier = Spawn("BluesHumidifier", Map.Center + new IntVec3(-6, 0, 6));
            CompForgedEmitter emitter = humidifier.TryGetComp<CompForgedEmitter>();
            // Spawning registers the emitter in the static ActiveEmitters list, and destroying the
            // building removes it again.
            Assert.Contains(emitter, CompForgedEmitter.ActiveEmitters);

            // Twelve ticks are enough for the emitter to make sparks.
            Find.TickManager.DoTicks(12);
            Assert.True(SparkCount > 0);

            humidifier.Destroy();
            Assert.DoesNotContain(emitter, CompForgedEmitter.ActiveEmitters);
            ClearSparks();
        }

        [Fact]
        public void J7_EmitterStopsWithoutFuelAndTakesFlickerFromItsGlow()
        {
            CleanUp();
            Thing torch = Spawn("Torch", Map.Center + new IntVec3(6, 0, -6));
            CompForgedEmitter emitter = torch.TryGetComp<CompForgedEmitter>();
            // The emitter's flicker palette follows the torch's glow: its entry at index 2 has the
            // glow's hue to two decimal places.
            Color.RGBToHSV(torch.TryGetComp<CompGlower>().GlowColor.ToColor, out float hue, out _, out _);
            Color.RGBToHSV(emitter.FlickerPalette[2], out float middleHue, out _, out _);
            Assert.Equal(hue, middleHue, 2);

            // With the fuel gone, 8 ticks let the emitter stop, then the sparks it made before are
            // cleared, and 16 more ticks must make no new ones.
            torch.TryGetComp<CompRefuelable>().ConsumeFuel(100f);
            Find.TickManager.DoTicks(8);
            ClearSparks();
            Find.TickManager.DoTicks(16);
            Assert.Equal(0, SparkCount);
            torch.Destroy();
        }

        [Fact]
        public void J8_CycleEffectsMenuAndGodModeCommands()
        {
            Thing humidifier = Spawn("BluesHumidifier", Map.Center + new IntVec3(-8, 0, -8));
            CompForgedEmitter emitter = humidifier.TryGetComp<CompForgedEmitter>();
            // Without god mode, the humidifier's emitter offers only the cycle command with the
            // cog icon.
            DebugSettings.godMode = false;
            Command_Action cycle = Assert.Single(emitter.CompGetGizmosExtra().Cast<Command_Action>());
            Assert.Same(BlastTex.TO_Cog, cycle.icon);

            int queued = Effects("effectsToAdd").Count;
            cycle.ProcessInput(new Event());
            FloatMenu menu = Find.WindowStack.WindowOfType<FloatMenu>();
            // The cycle menu lists one option per loaded SingleTakeDef; choosing FireSprinkles
            // queues one runner and closes the menu.
            Assert.Equal(DefDatabase<SingleTakeDef>.DefCount, menu.options.Count);
            HostFixture.Draw(menu);
            HostFixture.Click(menu, "FireSprinkles");
            Assert.Equal(queued + 1, Effects("effectsToAdd").Count);
            Assert.False(menu.IsOpen);

            DebugSettings.godMode = true;
            try
            {
                List<Command_Action> commands = emitter.CompGetGizmosExtra().Cast<Command_Action>().ToList();
                // God mode adds two commands after the cycle one: index 1 toggles BlastSet.flicker
                // and is pressed twice to put it back, and index 2 reloads the defs.
                Assert.Equal(new[] { "Cycle Effects", "Toggle flicker", "Reload Defs" }, commands.Select(c => c.defaultLabel));
                bool flicker = BlastSet.flicker;
                commands[1].ProcessInput(new Event());
                Assert.Equal(!flicker, BlastSet.flicker);
                commands[1].ProcessInput(new Event());
                commands[2].ProcessInput(new Event());
                Assert.Equal("Forge defs reloaded", Messages.Shown.Last().text);
            }
            finally { DebugSettings.godMode = false; }

            Thing torch = Spawn("Torch", Map.Center + new IntVec3(8, 0, 8));
            // With god mode off, the torch's emitter shows no commands, unlike the humidifier's.
            Assert.Empty(torch.TryGetComp<CompForgedEmitter>().CompGetGizmosExtra());
            torch.Destroy();
            humidifier.Destroy();
            CleanUp();
        }

        [Fact]
        public void J9_FireOverlaysOfBuildingsBecomeForgedEmitters()
        {
            ThingDef torch = DefDatabase<ThingDef>.GetNamed("Torch");
            ThingDef darkTorch = DefDatabase<ThingDef>.GetNamed("DarkTorch");
            // After loading, the fire overlay comps of Torch and DarkTorch are replaced by forged
            // fire emitter properties naming the Flamme and DarkFlamme effects.
            Assert.DoesNotContain(torch.comps.Concat(darkTorch.comps), c => c is CompProperties_FireOverlay);

            CompProperties_ForgedFireEmitter flame = Assert.Single(torch.comps.OfType<CompProperties_ForgedFireEmitter>());
            Assert.Equal("Flamme", flame.effectDef.defName);
            Assert.Equal(0.5f, flame.fireSize);
            Assert.Equal(new Vector3(0f, 0f, 0.15f), flame.offset);
            CompProperties_ForgedFireEmitter dark = Assert.Single(darkTorch.comps.OfType<CompProperties_ForgedFireEmitter>());
            Assert.Equal("DarkFlamme", dark.effectDef.defName);
            Assert.Equal(new Vector3(0f, 0f, 0.2f), dark.DrawOffsetForRot(Rot4.South));

            ClearSparks();
            Thing spawned = Spawn("Torch", Map.Center + new IntVec3(-4, 0, 10));
            // A spawned torch gets a CompForgedFireEmitter, found through its CompForgedEmitter
            // base type, and it makes sparks within 12 ticks.
            Assert.IsType<CompForgedFireEmitter>(spawned.TryGetComp<CompForgedEmitter>());
            Find.TickManager.DoTicks(12);
            Assert.True(SparkCount > 0);
            spawned.Destroy();
        }

        [Fact]
        public void J10_WildfireOverlayHidesFireGraphicAndSmokeBelowDanger()
        {
            // The Fire def gets a forged fire overlay comp; the three BlastSet values read here
            // are changed below and put back in the finally.
            Assert.Contains(ForgeDefs.Fire.comps, c => c is CompProperties_ForgedFireOverlay);
            int disableAt = BlastSet.disableAt;
            bool vanilla = BlastSet.vanillaEffects, debug = BlastSet.fireDebug;
            CleanUp();
            IntVec3 cell = Map.Center + new IntVec3(10, 0, 10);
            // Single below relies on CleanUp having removed every other fire.
            FireUtility.TryStartFireIn(cell, Map, 0.5f);
            Fire fire = Map.listerThings.AllThings.OfType<Fire>().Single();
            try
            {
                ClearSparks();
                Find.TickManager.DoTicks(12);
                Assert.True(SparkCount > 0);
                int meshes = Graphics.MeshesDrawn;
                // While the overlay runs, drawing the fire's flicker graphic adds no mesh, so the
                // vanilla flames stay hidden.
                new Graphic_Flicker().DrawWorker(fire.DrawPos, Rot4.North, fire.def, fire, 0f);
                Assert.Equal(meshes, Graphics.MeshesDrawn);

                // With vanillaEffects off, a tick of the fire spawns no smoke.
                BlastSet.vanillaEffects = false;
                int smoke = fire.smokeSpawned;
                Find.TickManager.DoTicks(1);
                Assert.Equal(smoke, fire.smokeSpawned);

                BlastSet.fireDebug = true;
                Assert.Contains("Forge Fire Size: 0.50", fire.GetInspectString());

                // Setting disableAt to 0 turns the overlay off for this fire. After 8 ticks to
                // react, the cleared sparks stay at 0 for 16 more ticks, smoke spawns again
                // although vanillaEffects is still false, and the flicker graphic draws its mesh
                // again.
                BlastSet.disableAt = 0;
                Find.TickManager.DoTicks(8);
                ClearSparks();
                Find.TickManager.DoTicks(16);
                Assert.Equal(0, SparkCount);
                Assert.True(fire.smokeSpawned > smoke);
                new Graphic_Flicker().DrawWorker(fire.DrawPos, Rot4.North, fire.def, fire, 0f);
                Assert.Equal(meshes + 1, Graphics.MeshesDrawn);
            }
            finally
            {
                BlastSet.disableAt = disableAt; BlastSet.vanillaEffects = vanilla; BlastSet.fireDebug = debug;
                CleanUp();
            }
        }

        [Fact]
        public void J11_BlindingBrightEffectTintsTheSkyForAWhile()
        {
            CleanUp();
            // Moves on to tick 46000 of the current day; for example, at 30000 ticks into the day
            // it advances 16000 ticks.
            if (GenCelestial.CurCelestialSunGlow(Map) > 0f) Find.TickManager.DoTicks(46000 - Find.TickManager.TicksGame % GenDate.TicksPerDay); // on to the night
            Assert.Equal(0f, GenCelestial.CurCelestialSunGlow(Map));
            EffectRunner.CreateAt(Map.Center.ToVector3Shifted(), Map, Take("BluesBombBlast"));

            // The blast adds one tinted sky condition lasting 70 to 99 ticks, whose sky glow
            // target is half the current sun glow; the condition ends on its own after its
            // duration.
            GameCondition_TintedSky tint = Assert.Single(Map.gameConditionManager.ActiveConditions.OfType<GameCondition_TintedSky>());
            Assert.InRange(tint.Duration, 70, 99);
            Assert.Equal(GenCelestial.CurCelestialSunGlow(Map) * 0.5f, tint.SkyTarget(Map).Value.glow);
            Find.TickManager.DoTicks(tint.Duration + 1);
            Assert.Empty(Map.gameConditionManager.ActiveConditions.OfType<GameCondition_TintedSky>());
            CleanUp();
        }

        [Fact]
        public void J12_DebugActionClearsTheSkyTint()
        {
            CleanUp();
            EffectRunner.CreateAt(Map.Center.ToVector3Shifted(), Map, Take("BluesBombBlast"));

            // ClearAllSkyTints ends the active tint and reports it; called again with no tint
            // left, it shows the other message.
            ForgeInit.ClearAllSkyTints();
            Assert.False(Map.gameConditionManager.ConditionIsActive(ForgeDefs.BluesTintedSky));
            Assert.Equal("Cleared active sky tints.", Messages.Shown.Last().text);
            ForgeInit.ClearAllSkyTints();
            Assert.Equal("No active sky tints found on this map.", Messages.Shown.Last().text);
            CleanUp();
        }

        [Fact]
        public void J13_HumidifierSettingShowsOrHidesItInTheMiscMenu()
        {
            bool was = BlastSet.humidifier;
            Dialog_ModSettings dialog = OpenSettings();
            // Clicking the humidifier toggle and closing the dialog applies the setting: when it
            // is on, the def gets Misc as its designation category and appears among that
            // category's designators, and when it is off it loses both.
            HostFixture.Click(dialog, "BluesHumidifier");
            HostFixture.Click(dialog, "CloseButton");

            Assert.Equal(!was, BlastSet.humidifier);
            Assert.Equal(was ? null : ForgeDefs.Misc, ForgeDefs.BluesHumidifier.designationCategory);
            Assert.Equal(!was, ForgeDefs.Misc.AllResolvedDesignators.Contains(ForgeDefs.BluesHumidifier));

            // The field is put back, and UpdateHumidifierVisibility applies it to the menu, since
            // no dialog closes here.
            BlastSet.humidifier = was;
            ForgeInit.UpdateHumidifierVisibility();
            Assert.Equal(was, ForgeDefs.Misc.AllResolvedDesignators.Contains(ForgeDefs.BluesHumidifier));
        }

        [Fact]
        public void J14_ReloadRebuildsEffectsFromDiskAndRepointsLinks()
        {
            SingleTakeDef oldFlamme = Take("Flamme");
            ColorDef noon = DefDatabase<ColorDef>.GetNamed("ForgedSky_Noon1");

            // Reloading builds new SingleTakeDef objects from disk while the ColorDefs keep their
            // instances, and it repoints both the Torch emitter's effectDef and the Bomb entry of
            // BlastCache.explosions to the new objects.
            DefReloader.ReloadBlastDefs();

            SingleTakeDef flamme = Take("Flamme");
            Assert.NotSame(oldFlamme, flamme);
            Assert.Same(noon, DefDatabase<ColorDef>.GetNamed("ForgedSky_Noon1"));
            Assert.Same(flamme, DefDatabase<ThingDef>.GetNamed("Torch").GetCompProperties<CompProperties_ForgedFireEmitter>().effectDef);
            Assert.Same(Take("BluesBombBlast"), BlastCache.explosions[DamageDefOf.Bomb].Single());
            Assert.True(Log.Has("Message", $"[Forge] Reloaded {DefDatabase<SingleTakeDef>.DefCount} effects from 1 mods: Forge."));
        }
    }
}
