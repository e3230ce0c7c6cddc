/*
 * Runs the ZaltaBex buildings, jobs and thoughts on the shared host map and checks what they do.
 * Each test spawns what it needs through a Spawned helper inside a using block, so those things
 * are destroyed at the end and the next test finds the map clear. Time is moved with the tick
 * manager. Results are read back from rooms, comps, the global sound and effecter logs, and the
 * recorded drawn fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Xunit;

namespace Mods.Tests
{
    /// <summary>
    /// The Host collection shares one HostFixture and its map, and xUnit runs the tests of a
    /// collection one at a time, so every test must undo its own spawns.
    /// </summary>
    [Collection("Host")]
    public class Part001_ZaltaBexTests
    {
        private readonly HostFixture host;
        public Part001_ZaltaBexTests(HostFixture host) { this.host = host; }

        private static ThingDef Def(string name) => DefDatabase<ThingDef>.GetNamed(name);

        /// <summary>Things spawned by one test, destroyed at its end.</summary>
        private sealed class Spawned : IDisposable
        {
            private readonly Map map;
            public readonly List<Thing> things = new List<Thing>();
            public Spawned(Map map) { this.map = map; }
            /// <summary>
            /// Every added thing is recorded and Dispose destroys them in the order added; anything
            /// spawned another way, such as the dart motes, has to be put into things by hand.
            /// </summary>
            public T Add<T>(T thing, IntVec3 cell, Rot4 rot = default) where T : Thing { GenSpawn.Spawn(thing, cell, map, rot); things.Add(thing); return thing; }
            public Thing Add(string def, IntVec3 cell, Rot4 rot = default) => Add(ThingMaker.MakeThing(Def(def)), cell, rot);
            public Pawn Pawn(IntVec3 cell) => Add(PawnMaker.Colonist("Player"), cell);
            public void Dispose() { foreach (Thing t in things) t.Destroy(); }
        }

        /// <summary>A closed 6x6 room (x 35..40, z 5..10) with an AC unit facing north in its top wall.</summary>
        private Building_TempControl RoomWithAC(Spawned s)
        {
            // Walls ring x 34..41, z 4..11 but leave out (36,11) and (37,11), which the two-cell
            // AC fills; its cold side is room cells (36,10) and (37,10) and its hot side (36,12)
            // and (37,12), as J2 checks.
            for (int x = 34; x <= 41; x++)
                for (int z = 4; z <= 11; z++)
                    if ((x == 34 || x == 41 || z == 4 || z == 11) && !(z == 11 && (x == 36 || x == 37)))
                        s.Add("Wall", new IntVec3(x, 0, z));
            return (Building_TempControl)s.Add("ACUnit", new IntVec3(36, 0, 11), Rot4.North);
        }

        private static Pawn StartJob(Spawned s, string jobDef, IntVec3 at, LocalTargetInfo target)
        {
            Pawn p = s.Pawn(at);
            p.jobs.StartJob(new Job(DefDatabase<JobDef>.GetNamed(jobDef), target));
            return p;
        }

        [Fact]
        public void J1_ACUnitCoolsTheRoomOnItsColdSide()
        {
            using Spawned s = new Spawned(host.Map);
            Building_TempControl ac = RoomWithAC(s);
            // Closes a second room north of the AC (x 35..40, z 12..16) that shares the top wall,
            // so the pumped-out heat has a room to go into and can be measured.
            for (int x = 34; x <= 41; x++)
                for (int z = 12; z <= 17; z++)
                    if (x == 34 || x == 41 || z == 17) s.Add("Wall", new IntVec3(x, 0, z));
            Room room = new IntVec3(36, 0, 10).GetRoom(host.Map), hotRoom = new IntVec3(36, 0, 12).GetRoom(host.Map);
            Assert.False(room.UsesOutdoorTemperature);
            room.Temperature = 30f;
            hotRoom.Temperature = 30f;
            Find.TickManager.DoTicks(GenTicks.TickRareInterval);
            // After one rare interval the cold room is below 30 but not past the target, and the
            // hot room is warmer; at high power the output is the full base consumption, negative
            // as a draw.
            Assert.InRange(room.Temperature, ac.compTempControl.targetTemperature, 29.9f);
            Assert.True(hotRoom.Temperature > 30f);
            Assert.True(ac.compTempControl.operatingAtHighPower);
            Assert.Equal(-ac.compPowerTrader.Props.basePowerConsumption, ac.compPowerTrader.PowerOutput);
        }

        [Fact]
        public void J1_BlockedColdSideLeavesTheRoomAndRunsAtLowPower()
        {
            using Spawned s = new Spawned(host.Map);
            Building_TempControl ac = RoomWithAC(s);
            // Blocking just one of the two cold-side cells stops the unit: the room stays at
            // exactly 30 and the draw falls to base consumption times lowPowerConsumptionFactor.
            s.Add("Wall", new IntVec3(37, 0, 10));
            Room room = new IntVec3(38, 0, 8).GetRoom(host.Map);
            room.Temperature = 30f;
            Find.TickManager.DoTicks(GenTicks.TickRareInterval);
            Assert.Equal(30f, room.Temperature);
            Assert.False(ac.compTempControl.operatingAtHighPower);
            Assert.Equal(-ac.compPowerTrader.Props.basePowerConsumption * ac.compTempControl.Props.lowPowerConsumptionFactor, ac.compPowerTrader.PowerOutput);
        }

        [Fact]
        public void J2_PlacementIsRefusedNextToImpassableCellsAndTheGhostDraws()
        {
            ThingDef acDef = Def("ACUnit");
            PlaceWorker worker = acDef.PlaceWorkers.Single();
            using Spawned s = new Spawned(host.Map);
            IntVec3 center = new IntVec3(20, 0, 40);
            Assert.True(worker.AllowsPlacing(acDef, center, Rot4.East, host.Map).Accepted);
            // A wall diagonal to the centre, one west and one south, is enough to refuse the spot,
            // and the reason text is expected to be "ACUnit".
            s.Add("Wall", center + IntVec3.West + IntVec3.South);
            AcceptanceReport refused = worker.AllowsPlacing(acDef, center, Rot4.East, host.Map);
            Assert.False(refused.Accepted);
            Assert.Equal("ACUnit", refused.Reason);
            Assert.True(worker.AllowsPlacing(acDef, center + new IntVec3(0, 0, 5), Rot4.East, host.Map).Accepted);
            // A wall blueprint blocks as well, so a planned wall also refuses the spot.
            s.Add("Blueprint_Wall", center + new IntVec3(1, 0, 5));
            Assert.False(worker.AllowsPlacing(acDef, center + new IntVec3(0, 0, 5), Rot4.East, host.Map).Accepted);

            Building_TempControl ac = RoomWithAC(s);
            // FieldEdgesDrawn collects every field drawn, so it is cleared first to keep only this
            // ghost's three: the cold-side cells, the hot-side cells, then every cell of the cold
            // room.
            GenDraw.FieldEdgesDrawn.Clear();
            worker.DrawGhost(acDef, ac.Position, ac.Rotation, Color.white);
            Assert.Equal(3, GenDraw.FieldEdgesDrawn.Count);
            Assert.Equal(new[] { new IntVec3(36, 0, 10), new IntVec3(37, 0, 10) }, GenDraw.FieldEdgesDrawn[0].cells);
            Assert.Equal(GenTemperature.ColorSpotCold, GenDraw.FieldEdgesDrawn[0].color);
            Assert.Equal(new[] { new IntVec3(36, 0, 12), new IntVec3(37, 0, 12) }, GenDraw.FieldEdgesDrawn[1].cells);
            Assert.Equal(new IntVec3(36, 0, 10).GetRoom(host.Map).CellCount, GenDraw.FieldEdgesDrawn[2].cells.Count);
            Assert.Equal(GenTemperature.ColorRoomCold, GenDraw.FieldEdgesDrawn[2].color);
        }

        [Fact]
        public void J3_TrashBinDestroysNearbyFilthOnItsTimer()
        {
            using Spawned s = new Spawned(host.Map);
            // The near filth is two cells east and one north of the bin; the far one is ten cells
            // east, outside the cleaning reach the test expects.
            Thing bin = s.Add("TrashBin", new IntVec3(10, 0, 40));
            Thing near = s.Add("Filth_Dirt", new IntVec3(12, 0, 41));
            Thing far = s.Add("Filth_Dirt", new IntVec3(20, 0, 40));
            int timer = bin.def.GetCompProperties<ZaltaBex.CompProperties_BinClean>().TimerInTicks;
            // Stopping one tick short checks that cleaning happens exactly when the timer runs out
            // and not earlier.
            Find.TickManager.DoTicks(timer - 1);
            Assert.False(near.Destroyed);
            Find.TickManager.DoTicks(1);
            Assert.True(near.Destroyed);
            Assert.False(far.Destroyed);
        }

        [Fact]
        public void J4_ArcadeJobPlaysArcadeSounds()
        {
            using Spawned s = new Spawned(host.Map);
            // SoundDef.Played is global and keeps earlier tests' sounds, so only entries after
            // before are searched; J7 does the same.
            int before = SoundDef.Played.Count;
            StartJob(s, "Play_Arcade", new IntVec3(5, 0, 30), new IntVec3(5, 0, 31));
            Find.TickManager.DoTicks(5000);
            Assert.Contains(SoundDef.Played.Skip(before), d => d.defName.StartsWith("Arcade_SFX"));
        }

        [Fact]
        public void J5_ComputerJobsAddAndRaiseTheLearningBoost()
        {
            using Spawned s = new Spawned(host.Map);
            HediffDef boost = ZaltaBex.HediffDefOf.Computer_LearningBoost;
            Pawn industrial = StartJob(s, "Play_ComputerIndustrial", new IntVec3(5, 0, 20), new IntVec3(5, 0, 21));
            Pawn modern = StartJob(s, "Play_ComputerModern", new IntVec3(8, 0, 20), new IntVec3(8, 0, 21));
            Find.TickManager.DoTicks(5000);
            Assert.True(industrial.health.hediffSet.GetFirstHediffOfDef(boost).Severity > boost.initialSeverity);
            Assert.True(modern.health.hediffSet.GetFirstHediffOfDef(boost).Severity > boost.initialSeverity);
        }

        [Fact]
        public void J6_DartsJobThrowsDartMotesAtTheBoard()
        {
            using Spawned s = new Spawned(host.Map);
            IntVec3 board = new IntVec3(5, 0, 15);
            Pawn p = StartJob(s, "Play_Darts", new IntVec3(5, 0, 10), board);
            // The wait shortens with Shooting: level 0 waits 400 ticks and level 10 waits 300, by
            // which time exactly one dart is expected.
            Find.TickManager.DoTicks(400 - 10 * p.skills.GetSkill(SkillDefOf.Shooting).Level);
            List<MoteThrown> darts = host.Map.listerThings.ThingsOfDef(ZaltaBex.ThingDefOf.Mote_FlyingDart).Cast<MoteThrown>().ToList();
            // The job spawned these motes, not Spawned, so they are added to its list to be
            // destroyed with the rest.
            s.things.AddRange(darts);
            MoteThrown dart = Assert.Single(darts);
            Assert.Equal(p.Position, dart.Position);
            // The board lies straight north of the pawn, so the move angle is 0. Air time is the
            // horizontal distance to a point 0.6 north of the board centre divided by a speed of
            // 5.2: from the pawn's cell centre that is 5.6 / 5.2 ≈ 1.08.
            Assert.Equal(0f, dart.MoveAngle, 3);
            Vector3 aim = board.ToVector3Shifted() + new Vector3(0f, 0f, 0.6f);
            Assert.Equal((dart.exactPosition - aim).MagnitudeHorizontal() / 5.2f, dart.airTimeLeft, 4);
        }

        [Fact]
        public void J7_PunchingBagJobPlaysPunchSounds()
        {
            using Spawned s = new Spawned(host.Map);
            int before = SoundDef.Played.Count;
            StartJob(s, "Play_PunchingBag", new IntVec3(12, 0, 30), new IntVec3(12, 0, 31));
            Find.TickManager.DoTicks(5000);
            Assert.Contains(SoundDef.Played.Skip(before), d => d == RimWorld.SoundDefOf.Pawn_Melee_Punch_Miss || d == RimWorld.SoundDefOf.Pawn_Melee_Punch_HitPawn);
        }

        [Fact]
        public void J8_PianoAndRouletteJobsRunTheirEffecterAtTheNearestCell()
        {
            using Spawned s = new Spawned(host.Map);
            // Both are two-cell AC units covering (20,20)-(21,20) and (20,25)-(21,25). From
            // (23,19) the nearest piano cell is (21,20), and from (18,26) the nearest table cell
            // is (20,25); those are the cells the effecters must target.
            Thing piano = s.Add("ACUnit", new IntVec3(20, 0, 20), Rot4.North);
            Thing table = s.Add("ACUnit", new IntVec3(20, 0, 25), Rot4.North);
            Pawn pianist = StartJob(s, "Play_Piano", new IntVec3(23, 0, 19), piano);
            Pawn gambler = StartJob(s, "Play_Roulette", new IntVec3(18, 0, 26), table);
            int before = Effecter.Spawned.Count;
            Find.TickManager.DoTicks(1);
            List<Effecter> made = Effecter.Spawned.Skip(before).ToList();
            Assert.Equal(new IntVec3(21, 0, 20), made.Single(e => e.def == ZaltaBex.EffecterDefOf.Joy_PlayPiano).lastTargetA.Cell);
            Assert.Equal(new IntVec3(20, 0, 25), made.Single(e => e.def == ZaltaBex.EffecterDefOf.Joy_HoldChips).lastTargetA.Cell);
        }

        [Fact]
        public void J9_RadioThoughtIsActiveNearAPoweredRadio()
        {
            ThoughtWorker worker = DefDatabase<ThoughtDef>.GetNamed("RadioMusic").Worker;
            using Spawned s = new Spawned(host.Map);
            Pawn p = s.Pawn(new IntVec3(40, 0, 40));
            Assert.False(worker.CurrentState(p).Active);
            // An industrial radio four cells north gives stage 0, and a spacer radio six cells
            // east raises it to stage 1. Switching the spacer off drops it back to the industrial
            // radio's stage.
            s.Add("Radio_Industrial", new IntVec3(40, 0, 44));
            Assert.Equal(0, worker.CurrentState(p).StageIndex);
            Thing spacer = s.Add("Radio_Spacer", new IntVec3(46, 0, 40));
            Assert.Equal(1, worker.CurrentState(p).StageIndex);
            spacer.TryGetComp<CompPowerTrader>().PowerOn = false;
            Assert.Equal(0, worker.CurrentState(p).StageIndex);
        }

        [Fact]
        public void J9_RadioThoughtNeedsTheRadioInRangeAndTheListenerSpawned()
        {
            ThoughtWorker worker = DefDatabase<ThoughtDef>.GetNamed("RadioMusic").Worker;
            using Spawned s = new Spawned(host.Map);
            Pawn p = s.Pawn(new IntVec3(40, 0, 40));
            // An industrial radio six cells away is out of range while one four cells away is in
            // range, so its reach lies between the two; a despawned listener never has the
            // thought.
            s.Add("Radio_Industrial", new IntVec3(40, 0, 46));
            Assert.False(worker.CurrentState(p).Active);
            s.Add("Radio_Industrial", new IntVec3(40, 0, 44));
            Assert.True(worker.CurrentState(p).Active);
            p.DeSpawn();
            Assert.False(worker.CurrentState(p).Active);
        }
    }
}
