/*
 * Exercises the RimRelations mod inside a shared host game, checking that each hook turns game
 * events into remembered bond changes, messages, thoughts, stat effects, UI and saved data. Most
 * tests spawn throwaway colonists with Colonists, seed bond values through Comp or Supportive,
 * trigger one vanilla or cross-mod action, and then look up the resulting memory with Memory.
 * Tests that change settings wrap them in a SettingsScope so later tests see the original values.
 * Tests that depend on a random roll push a seed found by SeedWhereFirstValue and pop it in a
 * finally block, which keeps the global random state unchanged for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using LoveyDoveySexWithEuterpe;
using LudeonTK;
using Maux36.RimPsyche;
using RimRelations;
using RimTalk.API;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Xunit;

namespace Mods.Tests
{
    /// <summary>
    /// Putting the class in the "Host" collection makes xUnit run these tests one after another
    /// with the same HostFixture. They all read and change one live game, one map and one settings
    /// object.
    /// </summary>
    [Collection("Host")]
    public class Part020_RimRelationsTests
    {
        /// <summary>
        /// The injected fixture that loaded the game. Most tests reach game state through static
        /// accessors instead, and only the settings tests use it to get the mod instance.
        /// </summary>
        private readonly HostFixture host;
        public Part020_RimRelationsTests(HostFixture host) { this.host = host; }

        /// <summary>
        /// Looked up from the current game on every use, so a test always reaches the component
        /// that the running game ticks and saves.
        /// </summary>
        private static RimRelationsComponent Comp => Current.Game.GetComponent<RimRelationsComponent>();
        /// <summary>
        /// The live settings object that the mod reads; assigning to it takes effect at once, which
        /// is why writes are wrapped in SettingsScope.
        /// </summary>
        private static RimRelationsSettings Settings => RimRelationsSettingsUtility.Settings;
        /// <summary>
        /// Current game tick, read again on each access; J1 compares it against the tick stamped on
        /// each bond.
        /// </summary>
        private static int Now => Find.TickManager.TicksGame;

        /// <summary>Fresh colonists for one test, spawned side by side in a row far from the fixture's two; destroyed afterwards.</summary>
        private sealed class Colonists : IDisposable
        {
            private readonly List<Pawn> pawns = new List<Pawn>();
            /// <summary>
            /// Pawns are placed on consecutive x cells starting at 3, all with z = 5. With three
            /// names they stand at (3,0,5), (4,0,5) and (5,0,5), so the indexes c[0], c[1], c[2]
            /// follow the order of the names and neighbours are one cell apart.
            /// </summary>
            public Colonists(params string[] names)
            {
                int x = 3;
                foreach (string n in names) pawns.Add((Pawn)GenSpawn.Spawn(PawnMaker.Colonist(n), new IntVec3(x++, 0, 5), Find.CurrentMap));
            }
            public Pawn this[int i] => pawns[i];
            /// <summary>
            /// Only pawns that are still alive are destroyed, so a test that destroys one of them
            /// itself does not cause a second Destroy call.
            /// </summary>
            public void Dispose() { foreach (Pawn p in pawns) if (!p.Destroyed) p.Destroy(); }
        }

        /// <summary>Puts every setting back as it was when the scope began.</summary>
        private sealed class SettingsScope : IDisposable
        {
            /// <summary>
            /// Captures every public field of the settings type at construction. A value field is
            /// copied; a reference field keeps the same object, so changes made inside that object
            /// are not undone. Properties are not captured.
            /// </summary>
            private readonly Dictionary<FieldInfo, object> saved = typeof(RimRelationsSettings).GetFields().ToDictionary(f => f, f => f.GetValue(Settings));
            /// <summary>
            /// Writes each saved value back through reflection. Fields added to the settings type
            /// are covered automatically because the field list is read at run time.
            /// </summary>
            public void Dispose() { foreach (var kv in saved) kv.Key.SetValue(Settings, kv.Value); }
        }

        /// <summary>
        /// Returns the newest memory with this exact label in the pair's profile. It returns null
        /// when the pair has no profile yet or no such memory, so Assert.Null can check that
        /// something was not recorded. Tests pass the pawns in either order, and J19 and J25 show
        /// that a lookup in reverse order finds the same profile.
        /// </summary>
        private static SocialMemoryEntry Memory(Pawn a, Pawn b, string label) => Comp.TryGet(a, b)?.Memories.LastOrDefault(m => m.Label == label);

        /// <summary>
        /// Sets a bond that the circle, mentor and gathering tests treat as supportive: trust 30,
        /// respect 10, and no rivalry or resentment. Linking pawns A–B and B–C this way is enough
        /// for J2 and J18 to see a circle of three.
        /// </summary>
        private static BondProfile Supportive(Pawn a, Pawn b)
        {
            BondProfile p = Comp.GetOrCreate(a, b);
            p.Trust = 30f; p.ProfessionalRespect = 10f; p.Rivalry = 0f; p.HiddenResentment = 0f;
            return p;
        }

        /// <summary>
        /// Writes a field, which may be private, by name on the object's runtime type. The tests
        /// use it to move the component's cooldown timestamps into the past.
        /// </summary>
        private static void SetField(object o, string name, object value) => AccessTools.Field(o.GetType(), name).SetValue(o, value);

        /// <summary>A seed whose first random value passes the check, so the part's next roll goes the way the test needs.</summary>
        private static int SeedWhereFirstValue(Func<float, bool> check)
        {
            // Tries seeds 1, 2, 3 and so on, and returns the first one whose first System.Random
            // NextDouble value passes the check. For example, with v < 0.12f it stops at the
            // lowest seed whose first draw is below 0.12. The loop has no upper limit and returns
            // only once a seed passes.
            for (int s = 1; ; s++) if (check((float)new System.Random(s).NextDouble())) return s;
        }

        [Fact]
        public void Start_HostLoadsModPatchesAndMakesComponent()
        {
            // Startup report for part "020": the load must not have failed, and the mod, startup
            // and component classes must have been found by name.
            PartReport report = HostLoader.ReportFor("020");
            Assert.False(report.Failed);
            Assert.Contains("RimRelationsMod", report.modClasses);
            Assert.Contains("RimRelationsStartup", report.startupClasses);
            Assert.Contains("RimRelationsComponent", report.components);
            // The load message must appear, and no warning tagged with the mod's prefix may have
            // been logged during loading.
            Assert.True(Log.Has("Message", "[RimRelations] Loaded social bond core."));
            Assert.False(Log.Has("Warning", "[RimRelations]"));
            // Counts every patched MakeNewToils method that has a postfix owned by the
            // "example.rimrelations" Harmony id. That is how many job drivers got a start hook.
            // The expected total is 27.
            int driverPatches = Harmony.GetAllPatchedMethods().Count(m => m.Name == "MakeNewToils" && Harmony.GetPatchInfo(m).Postfixes.Any(p => p.owner == "example.rimrelations"));
            Assert.Equal(27, driverPatches);
        }

        [Fact]
        public void J1_ComponentTickRecomputesEveryPairWithPassiveMemories()
        {
            using var settings = new SettingsScope();
            // An interval of 1 makes the very next tick a recompute. Turning sabotage off keeps a
            // random sabotage from adding memories or messages that these assertions do not
            // expect.
            Settings.UpdateIntervalTicks = 1;
            Settings.EnableSabotage = false;
            using var c = new Colonists("Rena", "Rolf", "Rita");
            // Only the first pair carries resentment, so only that pair should gain a passive "got
            // angry" memory. Pair 1–2 is the control case.
            Comp.GetOrCreate(c[0], c[1]).HiddenResentment = 40f;

            Find.TickManager.DoTicks(1);

            // Pairs 0–2 and 1–2 were never created by the test, yet TryGet must find them stamped
            // with this tick. The recompute therefore covers every colonist pair, including new
            // ones.
            foreach (var (a, b) in new[] { (c[0], c[1]), (c[0], c[2]), (c[1], c[2]) })
                Assert.Equal(Now, Comp.TryGet(a, b).LastUpdatedTick);
            Assert.NotNull(Memory(c[0], c[1], "got angry"));
            Assert.Null(Memory(c[1], c[2], "got angry"));
        }

        [Fact]
        public void J2_NewCircleIsAnnouncedOnItsSecondSighting()
        {
            using var settings = new SettingsScope();
            Settings.UpdateIntervalTicks = 1;
            Settings.EnableSabotage = false;
            using var c = new Colonists("Sia", "Sol", "Sam");
            // A chain 0–1–2 with no direct 0–2 link; the test expects it to count as one circle of
            // three.
            Supportive(c[0], c[1]); Supportive(c[1], c[2]);
            // Pushes the last circle message far into the past so the message cooldown cannot be
            // the reason nothing is announced.
            SetField(Comp, "lastSocialCircleMessageTick", -999999);
            // The host renders messages as the translation key followed by its arguments, so the
            // count matches the key prefix and requires all three names.
            Func<int> announced = () => Messages.Shown.Count(m => m.text.StartsWith("RR_MessageSocialCircleFormed(") && new[] { "Sia", "Sol", "Sam" }.All(m.text.Contains));

            // After the first sighting nothing is shown; only the second recompute that still
            // finds the same circle announces it.
            Find.TickManager.DoTicks(1);
            Assert.Equal(0, announced());
            Find.TickManager.DoTicks(1);
            Assert.Equal(1, announced());
            Assert.Equal(3, RimRelationsUtility.SocialCircleFor(c[0]).Count);
        }

        [Fact]
        public void J2_CircleHeldBackBySettingIsDroppedNotDelayed()
        {
            using var settings = new SettingsScope();
            Settings.UpdateIntervalTicks = 1;
            Settings.EnableSabotage = false;
            // Notifications are off for the first two ticks, which would be enough for an
            // announcement. Turning them back on and ticking twice more must not show the circle,
            // so a circle that was seen while muted is not kept for later.
            Settings.ShowSocialCircleNotifications = false;
            using var c = new Colonists("Nia", "Ned", "Noa");
            // A star around c[0] instead of a chain, so this circle has the same three members
            // either way.
            Supportive(c[0], c[1]); Supportive(c[0], c[2]);
            SetField(Comp, "lastSocialCircleMessageTick", -999999);

            Find.TickManager.DoTicks(2);
            Settings.ShowSocialCircleNotifications = true;
            Find.TickManager.DoTicks(2);

            Assert.DoesNotContain(Messages.Shown, m => m.text.StartsWith("RR_MessageSocialCircleFormed(") && m.text.Contains("Nia"));
        }

        [Fact]
        public void J3_SabotageLeavesTrashNearTargetAndTellsThePlayer()
        {
            using var settings = new SettingsScope();
            // A chance of 1 and an interval of 1 make sabotage happen on the first tick whenever a
            // pair qualifies.
            Settings.SabotageChance = 1f;
            Settings.SabotageIntervalTicks = 1;
            using var c = new Colonists("Vik", "Val");
            BondProfile p = Comp.GetOrCreate(c[0], c[1]);
            // High rivalry with negative trust is the pair state that this test expects to be
            // chosen for sabotage.
            p.Rivalry = 40f; p.Trust = -10f;
            ThingDef trash = DefDatabase<ThingDef>.GetNamed("Filth_Trash");
            // Trash listed before the tick, used with Except after the tick to find what this tick
            // added.
            List<Thing> before = Find.CurrentMap.listerThings.ThingsOfDef(trash);

            Find.TickManager.DoTicks(1);

            List<Thing> made = Find.CurrentMap.listerThings.ThingsOfDef(trash).Except(before).ToList();
            // The new trash is destroyed in finally so it stays off the shared map even when an
            // assertion fails.
            try
            {
                Assert.Single(made);
                Assert.NotNull(p.Memories.LastOrDefault(m => m.Label == "small sabotage"));
                // Either pawn may be chosen as the saboteur, so both orders of names are accepted.
                Assert.Contains(Messages.Shown, m => m.text == "RR_MessageSmallMess(Vik, Val)" || m.text == "RR_MessageSmallMess(Val, Vik)");
            }
            finally { made.ForEach(t => t.Destroy()); }
        }

        [Fact]
        public void J3_SabotageNeedsThePairWithinTenCells()
        {
            using var settings = new SettingsScope();
            Settings.SabotageChance = 1f;
            Settings.SabotageIntervalTicks = 1;
            using var c = new Colonists("Wes", "Wyn");
            // Moves c[1] to x = 30 while c[0] stays at x = 3, putting them 27 cells apart, well
            // beyond the ten-cell range in the test name.
            c[1].Position = new IntVec3(30, 0, 5);
            BondProfile p = Comp.GetOrCreate(c[0], c[1]);
            p.Rivalry = 40f; p.Trust = -10f;

            Find.TickManager.DoTicks(1);

            Assert.DoesNotContain(p.Memories, m => m.Label == "small sabotage");
        }

        [Fact]
        public void J4_SocialMomentAnnouncesWarmTalkOfSupportivePair()
        {
            using var settings = new SettingsScope();
            Settings.EnableSabotage = false;
            using var c = new Colonists("Wen", "Wil");
            BondProfile p = Supportive(c[0], c[1]);
            // Sets the last social event 30000 ticks back so the component's timer is not what
            // stops the moment from happening.
            SetField(Comp, "lastSocialEventTick", Now - 30000);

            // The pushed seed makes the component's next roll fall below 0.12. GameComponentTick
            // is called directly, not through DoTicks, so only this component uses the pushed
            // state before PopState restores the game's random state.
            Rand.PushState(SeedWhereFirstValue(v => v < 0.12f));
            try { Comp.GameComponentTick(); }
            finally { Rand.PopState(); }

            Assert.Contains(Messages.Shown, m => m.text == "RR_MessageWarmTalk(Wen, Wil)");
            // A warm moment writes one of two labels, so either one is accepted.
            Assert.Contains(p.Memories, m => m.Label == "shared a good talk" || m.Label == "helped each other");
        }

        [Fact]
        public void J4_SocialMomentIsTenseForResentfulPair()
        {
            using var settings = new SettingsScope();
            Settings.EnableSabotage = false;
            using var c = new Colonists("Tor", "Tia");
            BondProfile p = Comp.GetOrCreate(c[0], c[1]);
            // Resentment without trust; under the same seeded roll the pair's moment must come out
            // as a tense exchange instead of a warm talk.
            p.HiddenResentment = 20f;
            SetField(Comp, "lastSocialEventTick", Now - 30000);

            Rand.PushState(SeedWhereFirstValue(v => v < 0.12f));
            try { Comp.GameComponentTick(); }
            finally { Rand.PopState(); }

            Assert.Contains(Messages.Shown, m => m.text == "RR_MessageTenseExchange(Tor, Tia)");
        }

        [Fact]
        public void J5_InsultIsRememberedByTheRecipient()
        {
            using var c = new Colonists("Ina", "Ike");
            // Asserting the interaction really happened means a missing memory can only come from
            // the mod's hook and not from vanilla refusing the insult.
            Assert.True(c[0].interactions.TryInteractWith(c[1], DefDatabase<InteractionDef>.GetNamed("Insult")));

            SocialMemoryEntry m = Memory(c[0], c[1], "insulted me");
            // The insulter is stored as the actor and the recipient as the target, and the insult
            // also has to raise rivalry.
            Assert.Equal(c[0].thingIDNumber, m.ActorPawnId);
            Assert.Equal(c[1].thingIDNumber, m.TargetPawnId);
            Assert.True(Comp.TryGet(c[0], c[1]).Rivalry > 0f);
        }

        [Fact]
        public void J5_RomanceAttemptByATakenPawnIsCheatingOnTheLover()
        {
            using var c = new Colonists("Rob", "Rae", "Ros");
            // The initiator already has a lover, so one romance attempt must write two memories:
            // the recipient's and the lover's.
            c[0].relations.AddDirectRelation(DefDatabase<PawnRelationDef>.GetNamed("Lover"), c[2]);

            c[0].interactions.TryInteractWith(c[1], DefDatabase<InteractionDef>.GetNamed("RomanceAttempt"));

            Assert.NotNull(Memory(c[0], c[1], "romanced me"));
            Assert.NotNull(Memory(c[0], c[2], "cheated on me"));
        }

        [Fact]
        public void J5_RebuffIsRememberedAsTheRecipientRejectingTheInitiator()
        {
            using var c = new Colonists("Reb", "Ren");

            c[0].interactions.TryInteractWith(c[1], DefDatabase<InteractionDef>.GetNamed("Rebuff"));

            SocialMemoryEntry m = Memory(c[0], c[1], "rejected me");
            // The initiator calls Rebuff, yet the stored actor is the recipient and the target is
            // the initiator: the memory records the recipient rejecting the initiator.
            Assert.Equal((c[1].thingIDNumber, c[0].thingIDNumber), (m.ActorPawnId, m.TargetPawnId));
        }

        [Fact]
        public void J5_ArgumentIsMatchedByInteractionDefName()
        {
            using var c = new Colonists("Ari", "Ada");
            // The def name carries a cross-mod prefix; the hook must still see it as an argument.
            c[0].interactions.TryInteractWith(c[1], DefDatabase<InteractionDef>.GetNamed("RotR_Argument"));

            Assert.NotNull(Memory(c[0], c[1], "small argument"));
        }

        [Fact]
        public void J5_ChatAtAGatheringWithinOneCircleCanBecomeCircleTalk()
        {
            using var c = new Colonists("Cho", "Cyn", "Coe");
            Supportive(c[0], c[1]); Supportive(c[1], c[2]);
            // A party lord that contains all three colonists puts the chat inside a gathering
            // where everyone belongs to the same circle.
            Lord lord = LordMaker.MakeNewLord(Faction.OfPlayer, new LordJob_Joinable_Party(), Find.CurrentMap, new[] { c[0], c[1], c[2] });
            try
            {
                // The seed makes the roll fall below 0.22 so the chat also produces the circle
                // extra. The lord is removed in the outer finally so no party stays on the map.
                Rand.PushState(SeedWhereFirstValue(v => v < 0.22f));
                try { c[0].interactions.TryInteractWith(c[1], DefDatabase<InteractionDef>.GetNamed("Chitchat")); }
                finally { Rand.PopState(); }
            }
            finally { Find.CurrentMap.lordManager.RemoveLord(lord); }

            Assert.NotNull(Memory(c[0], c[1], "chatted with me"));
            // The normal chat memory is still written, and the circle extra may be either of two
            // labels.
            Assert.Contains(Comp.TryGet(c[0], c[1]).Memories, m => m.Label == "circle talk" || m.Label == "inside joke");
        }

        [Fact]
        public void J6_FeedingJobIsRememberedWhenItStarts()
        {
            using var c = new Colonists("Fae", "Fin");
            // Only starting the job is needed; the memory is recorded as soon as the driver's
            // toils are made, before any of them runs.
            c[0].jobs.StartJob(new Job(DefDatabase<JobDef>.GetNamed("Feed"), c[1]));

            Assert.NotNull(Memory(c[0], c[1], "fed me"));
        }

        [Fact]
        public void J6_DateDriverOfRomanceOnTheRimIsPatchedByName()
        {
            using var c = new Colonists("Kit", "Kai");
            // The job's first target is invalid and the partner is its second target, so the hook
            // has to read the partner from that second slot.
            c[0].jobs.StartJob(new Job(DefDatabase<JobDef>.GetNamed("InitiateKiss"), LocalTargetInfo.Invalid, c[1]));

            Assert.NotNull(Memory(c[0], c[1], "shared intimacy"));
        }

        [Fact]
        public void J6_PrisonerChatInRecruitModeIsRecruitment()
        {
            using var c = new Colonists("War", "Pri");
            // A prisoner in recruit mode; the recruit job must be recorded as recruitment and not
            // also as a plain chat.
            c[1].guest.isPrisoner = true;
            c[1].guest.interactionMode = DefDatabase<PrisonerInteractionModeDef>.GetNamed("AttemptRecruit");

            c[0].jobs.StartJob(new Job(DefDatabase<JobDef>.GetNamed("PrisonerAttemptRecruit"), c[1]));

            Assert.NotNull(Memory(c[0], c[1], "recruited me"));
            Assert.Null(Memory(c[0], c[1], "chatted with me"));
        }

        [Fact]
        public void J6_ExecutionTurnsCloseWitnessAgainstTheExecutioner()
        {
            using var c = new Colonists("Exa", "Vic", "Wit");
            c[2].relations.AddDirectRelation(DefDatabase<PawnRelationDef>.GetNamed("Lover"), c[1]);
            // The lover is moved to (40,0,40), far from the execution, and still remembers it, so
            // the test expects this reaction to depend on the relation and not on distance.
            c[2].Position = new IntVec3(40, 0, 40);

            c[0].jobs.StartJob(new Job(DefDatabase<JobDef>.GetNamed("Execute"), c[1]));

            Assert.NotNull(Memory(c[0], c[2], "executed someone close to me"));
        }

        [Fact]
        public void J7_HarmBetweenColonistsIsRememberedAndCoolsTheVictimsFriends()
        {
            using var c = new Colonists("Har", "Hal", "Hew");
            c[2].relations.AddDirectRelation(DefDatabase<PawnRelationDef>.GetNamed("Lover"), c[1]);

            // Cut damage of 9 with c[0] as instigator; the victim c[1] and the victim's lover c[2]
            // must both react.
            c[1].TakeDamage(new DamageInfo(DefDatabase<DamageDef>.GetNamed("Cut"), 9f, instigator: c[0]));

            Assert.NotNull(Memory(c[0], c[1], "hurt me"));
            // The witness's memory lies in the bond between c[2] and c[0], and the attacker is
            // recorded as its actor.
            SocialMemoryEntry witness = Memory(c[2], c[0], "hurt someone close to me");
            Assert.Equal(c[0].thingIDNumber, witness.ActorPawnId);
            // The message arguments name the victim first and then the attacker.
            Assert.Contains(Messages.Shown, m => m.text == "RR_MessageFriendsColder(Hal, Har)");
        }

        [Fact]
        public void J7_ProjectileHitIsCreditedToItsLauncher()
        {
            using var c = new Colonists("Sho", "Shy");
            Projectile bullet = (Projectile)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Bullet_Revolver"));
            // The bullet is launched from c[0] at c[1] but never spawned. It then serves as the
            // instigator, and the hit must be credited to its launcher and not to the bullet.
            bullet.Launch(c[0], c[1], c[1]);

            c[1].TakeDamage(new DamageInfo(DefDatabase<DamageDef>.GetNamed("Cut"), 3f, instigator: bullet));

            Assert.NotNull(Memory(c[0], c[1], "hit me"));
        }

        [Fact]
        public void J8_TendingAndRescuingAreRememberedAsHelp()
        {
            using var c = new Colonists("Doc", "Pat");
            TendUtility.DoTend(c[0], c[1]);
            // A direct tend is enough to record treatment; no job is involved.
            Assert.NotNull(Memory(c[0], c[1], "treated me"));

            c[0].jobs.StartJob(new Job(JobDefOf.Rescue, c[1]));
            // Starting a Rescue job records the carry right away. The rescue itself is recorded
            // only when the carried pawn is put down.
            Assert.NotNull(Memory(c[0], c[1], "carried me to safety"));
            c[0].carryTracker.TryStartCarry(c[1]);
            Assert.True(c[0].carryTracker.TryDropCarriedThing(c[0].Position, ThingPlaceMode.Near, out Thing dropped));

            // Checks that the dropped thing is the patient, so the rescue memory below comes from
            // dropping that pawn.
            Assert.Same(c[1], dropped);
            Assert.NotNull(Memory(c[0], c[1], "rescued me"));
        }

        [Fact]
        public void J8_DropOutsideARescueJobIsNoRescue()
        {
            using var c = new Colonists("Cal", "Cas");
            // The same carry and drop as in the rescue test, but inside a Feed job: a drop outside
            // a Rescue job must not count as a rescue.
            c[0].jobs.StartJob(new Job(DefDatabase<JobDef>.GetNamed("Feed"), c[1]));
            c[0].carryTracker.TryStartCarry(c[1]);

            c[0].carryTracker.TryDropCarriedThing(c[0].Position, ThingPlaceMode.Near, out _);

            Assert.Null(Memory(c[0], c[1], "rescued me"));
        }

        [Fact]
        public void J9_ArrestIsRememberedByTheArresteeAndAngersItsFriends()
        {
            using var c = new Colonists("Arr", "Ant", "Amy");
            c[2].relations.AddDirectRelation(DefDatabase<PawnRelationDef>.GetNamed("Lover"), c[1]);

            c[0].jobs.StartJob(new Job(DefDatabase<JobDef>.GetNamed("Arrest"), c[1]));
            // An arrest job carries a pawn too, but it must not be remembered as "carried me to
            // safety" the way Rescue is.
            Assert.Null(Memory(c[0], c[1], "carried me to safety"));
            // The arrest memory is written only once the arrest is accepted, here through
            // CheckAcceptArrest.
            Assert.True(CaptureUtility.CheckAcceptArrest(c[0], c[1]));

            SocialMemoryEntry m = Memory(c[0], c[1], "arrested me");
            Assert.Equal(c[0].thingIDNumber, m.ActorPawnId);
            Assert.Equal(c[1].thingIDNumber, m.TargetPawnId);
            // The arrestee's lover holds a grudge against the arrester in the bond between c[2]
            // and c[0].
            Assert.NotNull(Memory(c[2], c[0], "arrested someone close to me"));
        }

        [Fact]
        public void J10_EndedRomanceIsRememberedAsBreakupOrDivorce()
        {
            using var c = new Colonists("Luc", "Lea", "Lin");
            PawnRelationDef lover = DefDatabase<PawnRelationDef>.GetNamed("Lover"), spouse = DefDatabase<PawnRelationDef>.GetNamed("Spouse");
            c[0].relations.AddDirectRelation(lover, c[1]);
            c[0].relations.AddDirectRelation(spouse, c[2]);

            // Removing a Lover relation counts as a breakup and removing a Spouse relation counts
            // as a divorce. The final assertion checks that the relations really were removed as
            // well.
            c[0].relations.RemoveDirectRelation(lover, c[1]);
            c[0].relations.RemoveDirectRelation(spouse, c[2]);

            Assert.NotNull(Memory(c[0], c[1], "breakup"));
            Assert.NotNull(Memory(c[0], c[2], "divorce"));
            Assert.Empty(c[0].relations.DirectRelations);
        }

        [Fact]
        public void J10_EndedBondThatIsNotRomanticIsIgnored()
        {
            using var c = new Colonists("Bea", "Ben");
            c[0].relations.AddDirectRelation(PawnRelationDefOf.Bond, c[1]);

            c[0].relations.RemoveDirectRelation(PawnRelationDefOf.Bond, c[1]);

            // Bond is not romantic, so ending it must not even create a profile for the pair.
            Assert.Null(Comp.TryGet(c[0], c[1]));
        }

        [Fact]
        public void J11_OpinionIsBlendedWithTheBondUnlessSwitchedOff()
        {
            using var settings = new SettingsScope();
            using var c = new Colonists("Opa", "Ole");
            // Opinion measured before any profile exists, used as the baseline without the mod.
            int plain = c[0].relations.OpinionOf(c[1]);
            Comp.GetOrCreate(c[0], c[1]).Trust = 50f;

            Assert.True(c[0].relations.OpinionOf(c[1]) > plain);
            // This static switch is not a settings field, so SettingsScope would not restore it;
            // the finally block resets it instead.
            RimRelationsUtility.SuppressVanillaOpinionBlend = true;
            try { Assert.Equal(plain, c[0].relations.OpinionOf(c[1])); }
            finally { RimRelationsUtility.SuppressVanillaOpinionBlend = false; }
            // Opinion must drop back to the baseline both under the static switch and under the
            // setting.
            Settings.EnableVanillaOpinionBlend = false;
            Assert.Equal(plain, c[0].relations.OpinionOf(c[1]));
        }

        [Fact]
        public void J12_TrustedSkilledNeighbourRaisesLearnedXp()
        {
            using var settings = new SettingsScope();
            using var c = new Colonists("Tea", "Lrn");
            // A level-12 teacher next to a level-2 learner with trust 20: the case where the
            // mentor bonus applies.
            c[0].skills.GetSkill(SkillDefOf.Melee).Level = 12;
            c[1].skills.GetSkill(SkillDefOf.Melee).Level = 2;
            Comp.GetOrCreate(c[0], c[1]).Trust = 20f;
            SkillRecord skill = c[1].skills.GetSkill(SkillDefOf.Melee);

            skill.Learn(100f, true);
            // Learning 100 XP must give more than 100 and no more than 125, so the bonus stays
            // within a quarter of the XP gained.
            Assert.InRange(skill.xpSinceLastLevel, 100.01f, 125f);

            // XP is reset so the second measurement starts from zero, with the bonus switched off.
            skill.xpSinceLastLevel = 0f;
            Settings.EnableMentorBonus = false;
            skill.Learn(100f, true);
            Assert.Equal(100f, skill.xpSinceLastLevel);
        }

        [Fact]
        public void J12_TeacherFartherThanNineCellsGivesNoBonus()
        {
            using var c = new Colonists("Tut", "Tod");
            c[0].skills.GetSkill(SkillDefOf.Melee).Level = 12;
            // Moves the teacher to x = 20 while the learner stays at x = 4: 16 cells apart, beyond
            // the nine cells in the test name.
            c[0].Position = new IntVec3(20, 0, 5);
            Comp.GetOrCreate(c[0], c[1]).Trust = 20f;
            SkillRecord skill = c[1].skills.GetSkill(SkillDefOf.Melee);

            skill.Learn(100f, true);

            Assert.Equal(100f, skill.xpSinceLastLevel);
        }

        [Fact]
        public void J13_SupportiveNeighbourRaisesWorkSpeedAndCombatChances()
        {
            using var c = new Colonists("Wor", "Wex");
            BondProfile p = Comp.GetOrCreate(c[0], c[1]);
            // Trust and Protection of 20 are the supportive values this test uses for both stat
            // bonuses.
            p.Trust = 20f; p.Protection = 20f;

            Assert.True(c[0].GetStatValue(StatDefOf.WorkSpeedGlobal) > StatDefOf.WorkSpeedGlobal.defaultBaseValue);
            Assert.True(c[0].GetStatValue(StatDefOf.MeleeHitChance) > StatDefOf.MeleeHitChance.defaultBaseValue);
            // Max hit points must stay at the base value, so the bond affects only some stats.
            // These comparisons assume host colonists have no other modifiers to these stats.
            Assert.Equal(StatDefOf.MaxHitPoints.defaultBaseValue, c[0].GetStatValue(StatDefOf.MaxHitPoints));
        }

        [Fact]
        public void J13_WorkBonusIsKeptFor250Ticks()
        {
            using var c = new Colonists("Cay", "Coy");
            // Read before any bond exists, which also fills the cached value for this pawn.
            float alone = c[0].GetStatValue(StatDefOf.WorkSpeedGlobal);
            Comp.GetOrCreate(c[0], c[1]).Trust = 20f;

            // Right after the bond is created, the stat still shows the old value. The new bond
            // appears only after the 250 ticks below.
            Assert.Equal(alone, c[0].GetStatValue(StatDefOf.WorkSpeedGlobal));
            Find.TickManager.DoTicks(250);
            Assert.True(c[0].GetStatValue(StatDefOf.WorkSpeedGlobal) > alone);
        }

        [Fact]
        public void J14_GatheringWanderIsSteeredToACircleMember()
        {
            using var c = new Colonists("Gia", "Gus", "Gil");
            // Circle members stand at x = 20 and x = 21 while c[0] stays at x = 3, so landing near
            // c[1] cannot happen just by staying nearby.
            c[1].Position = new IntVec3(20, 0, 5);
            c[2].Position = new IntVec3(21, 0, 5);
            Supportive(c[0], c[1]); Supportive(c[1], c[2]);
            Lord lord = LordMaker.MakeNewLord(Faction.OfPlayer, new LordJob_Joinable_Party(), Find.CurrentMap, new[] { c[0], c[1], c[2] });
            try
            {
                IntVec3 dest;
                // The seed makes the steering roll fall below 0.65, and the chosen spot must be
                // within four cells of c[1].
                Rand.PushState(SeedWhereFirstValue(v => v < 0.65f));
                try { dest = new JobGiver_WanderInGatheringArea().GetExactWanderDest(c[0]); }
                finally { Rand.PopState(); }

                Assert.InRange(dest.DistanceTo(c[1].Position), 0f, 4f);
            }
            finally { Find.CurrentMap.lordManager.RemoveLord(lord); }
        }

        [Fact]
        public void J15_SituationalThoughtsFollowTheBonds()
        {
            using var c = new Colonists("Tho", "Tam", "Tes");
            ThoughtState State(string def, Pawn p) => DefDatabase<ThoughtDef>.GetNamed(def).Worker.CurrentState(p);
            // Combat skills of 10 and a bond with both trust and rivalry at 10; c[0] and c[1] must
            // get different protector stages.
            c[0].skills.GetSkill(SkillDefOf.Melee).Level = 10;
            c[0].skills.GetSkill(SkillDefOf.Shooting).Level = 10;
            BondProfile bond = Comp.GetOrCreate(c[0], c[1]);
            bond.Trust = 10f; bond.Rivalry = 10f;
            // Resentment exists only in the bond between c[0] and c[2], so c[1] must not get the
            // resentful thought.
            Comp.GetOrCreate(c[0], c[2]).HiddenResentment = 50f;

            Assert.Equal(1, State("RR_ResentfulBond", c[0]).StageIndex);
            Assert.False(State("RR_ResentfulBond", c[1]).Active);
            Assert.True(State("RR_FriendlyCompetition", c[1]).Active);
            Assert.Equal(0, State("RR_ProtectorBond", c[0]).StageIndex);
            Assert.Equal(1, State("RR_ProtectorBond", c[1]).StageIndex);
            // Adding a trusted bond between c[1] and c[2] must raise c[2]'s colony-climate thought
            // to stage 1.
            Comp.GetOrCreate(c[1], c[2]).Trust = 40f;
            Assert.Equal(1, State("RR_ColonyBondClimate", c[2]).StageIndex);
        }

        [Fact]
        public void J15_MoodEffectsSettingSilencesTheThoughts()
        {
            using var settings = new SettingsScope();
            using var c = new Colonists("Mue", "Mol");
            Comp.GetOrCreate(c[0], c[1]).HiddenResentment = 50f;
            // Resentment of 50 activates the thought in J15; with mood effects off it must be
            // inactive.
            Settings.EnableMoodEffects = false;

            Assert.False(DefDatabase<ThoughtDef>.GetNamed("RR_ResentfulBond").Worker.CurrentState(c[0]).Active);
        }

        [Fact]
        public void J16_MainTabPairViewPicksPawnsByLeftAndRightClick()
        {
            using var c = new Colonists("Mia", "Max");
            // c[1] tends c[0], so the pair has a memory for the pair view to list.
            TendUtility.DoTend(c[1], c[0]);
            MainTabWindow tab = DefDatabase<MainButtonDef>.GetNamed("RimRelations").TabWindow;
            HostFixture.Draw(tab);
            Assert.NotNull(GUIRecord.Find("RR_OpenRelations"));

            // A left click on the first name, then a frame so the window handles the click before
            // the second pick.
            GUIRecord.ClickAt(GUIRecord.Frame.First(d => d.kind == "Label" && d.text == "Mia").rect.center);
            tab.WindowOnGUI();
            GUIRecord.ClickAt(GUIRecord.Frame.First(d => d.kind == "Label" && d.text == "Max").rect.center);
            // The button is set after ClickAt so the click on the second name acts as a right
            // click, choosing the other side of the pair.
            Event.current.button = 1;
            tab.WindowOnGUI();
            // A fresh frame holds only what the window draws after both picks: the pair title, the
            // trust row and the memory key.
            GUIRecord.NewFrame();
            tab.WindowOnGUI();

            Assert.NotNull(GUIRecord.Frame.FirstOrDefault(d => d.text == "Mia -> Max"));
            Assert.NotNull(GUIRecord.Frame.FirstOrDefault(d => d.text == "RR_Trust"));
            Assert.NotNull(GUIRecord.Frame.FirstOrDefault(d => d.text == "RR_MemoryTreatedMe"));
            // The tab is taken off the window stack so it stays out of the next test's frames.
            Find.WindowStack.TryRemove(tab);
        }

        [Fact]
        public void J16_MainTabCircleRowSelectsItsMembers()
        {
            using var c = new Colonists("Cia", "Cob", "Cyd");
            Supportive(c[0], c[1]); Supportive(c[1], c[2]);
            MainTabWindow tab = DefDatabase<MainButtonDef>.GetNamed("RimRelations").TabWindow;
            HostFixture.Draw(tab);

            // Clicking the circle row selects its members. After a redraw a pair view that starts
            // with the first member must show, with either of the other two as partner.
            HostFixture.Click(tab, "RR_GroupTitleWithCount(");
            GUIRecord.NewFrame();
            tab.WindowOnGUI();

            Assert.Contains(GUIRecord.Frame, d => d.text != null && d.text.StartsWith("Cia -> C"));
            Find.WindowStack.TryRemove(tab);
        }

        [Fact]
        public void J16_ClassicTabListsPawnsAndShowsTheChosenOnesBonds()
        {
            using var settings = new SettingsScope();
            // The classic layout is chosen through a setting and restored by the scope when the
            // test ends.
            Settings.UseClassicRelationsTab = true;
            using var c = new Colonists("Kia", "Kim");
            Comp.GetOrCreate(c[0], c[1]).Trust = 20f;
            MainTabWindow tab = DefDatabase<MainButtonDef>.GetNamed("RimRelations").TabWindow;
            HostFixture.Draw(tab);
            Assert.Contains(GUIRecord.Frame, d => d.text != null && d.text.StartsWith("RR_HeaderCounts("));

            // Only Kim is clicked, yet the bond card title must begin with Kia, the other side of
            // the only bond.
            GUIRecord.ClickAt(GUIRecord.Frame.First(d => d.kind == "Label" && d.text == "Kim").rect.center);
            tab.WindowOnGUI();
            GUIRecord.NewFrame();
            tab.WindowOnGUI();

            Assert.Contains(GUIRecord.Frame, d => d.text != null && d.text.StartsWith("RR_BondCardTitle(Kia, "));
            Find.WindowStack.TryRemove(tab);
        }

        [Fact]
        public void J17_SettingsWindowTogglesAndResets()
        {
            using var settings = new SettingsScope();
            RimRelationsMod mod = host.ModOf<RimRelationsMod>();
            Dialog_ModSettings dialog = HostFixture.Draw(new Dialog_ModSettings(mod));
            // The window must draw exactly 10 labelled checkboxes and 3 sliders.
            Assert.Equal(10, GUIRecord.Frame.Count(d => d.kind == "CheckboxLabeled"));
            Assert.Equal(3, GUIRecord.Frame.Count(d => d.kind == "Slider"));

            bool sabotage = Settings.EnableSabotage;
            HostFixture.Click(dialog, "RR_EnableSabotage");
            Assert.Equal(!sabotage, Settings.EnableSabotage);
            Settings.SabotageChance = 0.5f;
            // Reset must turn sabotage back on and put the chance back to 0.12, whatever the two
            // previous steps changed.
            HostFixture.Click(dialog, "RR_ResetToDefaults");
            Assert.True(Settings.EnableSabotage);
            Assert.Equal(0.12f, Settings.SabotageChance);

            // Closing the dialog must write the settings file under the "020_RimRelations" folder
            // name; the scope restores only the values in memory, not that file.
            HostFixture.Click(dialog, "CloseButton");
            Assert.True(File.Exists(LoadedModManager.GetSettingsFilename("020_RimRelations", nameof(RimRelationsMod))));
        }

        [Fact]
        public void J17_SavedIntervalBelowTheSliderMinimumLoadsAsDefault()
        {
            using var settings = new SettingsScope();
            Settings.UpdateIntervalTicks = 5000;
            Settings.EnableSabotage = false;

            // Writes 5000, which the test expects to be below the slider minimum, then reads the
            // settings back into a new object.
            host.ModOf<RimRelationsMod>().WriteSettings();
            RimRelationsSettings loaded = LoadedModManager.ReadModSettings<RimRelationsSettings>("020_RimRelations", nameof(RimRelationsMod));

            // The low interval comes back as 30000, while the sabotage flag from the same file
            // stays false, so only the value out of range is replaced.
            Assert.Equal(30000, loaded.UpdateIntervalTicks);
            Assert.False(loaded.EnableSabotage);
        }

        [Fact]
        public void J18_DebugActionForcesACircleAndRecordsTalkBothWays()
        {
            using var c = new Colonists("Deb", "Dex", "Dot");
            // Finds the only non-public static debug action that acts on pawns on the map; Single
            // fails the test if there is none or more than one.
            MethodInfo action = typeof(RimRelationsDebugActions).GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .Single(m => m.GetCustomAttribute<DebugActionAttribute>()?.actionType == DebugActionType.ToolMapForPawns);

            action.Invoke(null, new object[] { c[0] });

            Assert.Equal(3, RimRelationsUtility.SocialCircleFor(c[0]).Count);
            Assert.NotNull(Memory(c[0], c[1], "circle talk"));
            // The forced talk is recorded in both directions, with a different label for each
            // direction.
            Assert.NotNull(Memory(c[1], c[0], "inside joke"));
        }

        [Fact]
        public void J19_ApiReadsAndRecordsBonds()
        {
            using var c = new Colonists("Api", "Abe");
            Assert.True(RimRelationsApi.IsReady);
            // Before anything is recorded the pawns have no bond, so reading it fails.
            Assert.False(RimRelationsApi.TryGetBond(c[0], c[1], out _));

            Assert.True(RimRelationsApi.TryRecordSocialEvent(c[0], c[1], RimRelationsApi.MemoryLabels.ChattedWithMe, 0.4f, 5f, 0f, 0f, 0f, 0f, 30000));

            // The bond is read in the reverse order from the one it was recorded in and must match
            // the component's profile. The snapshot reports the memory label as its translation
            // key.
            Assert.True(RimRelationsApi.TryGetBond(c[1], c[0], out RimRelationsBondSnapshot bond));
            Assert.Equal(Comp.TryGet(c[0], c[1]).Trust, bond.Trust);
            Assert.Equal("RR_MemoryChattedWithMe", bond.LastMemoryLabel);
        }

        [Fact]
        public void J19_ApiRefusesUntrackedPawnsAndEmptyLabels()
        {
            using var c = new Colonists("Una", "Uli", "Uma");
            // A pawn without a faction is not tracked, so events with it are refused.
            c[1].SetFaction(null);

            Assert.False(RimRelationsApi.TryRecordHelpfulEvent(c[0], c[1], RimRelationsApi.MemoryLabels.TreatedMe, 5f));
            // An empty label is refused, and so is a pair made of the same pawn twice; none of the
            // refused calls may create a profile.
            Assert.False(RimRelationsApi.TryRecordHarmfulEvent(c[2], c[0], "", 5f));
            Assert.False(RimRelationsApi.TryRecordSharedIntimacy(c[0], c[0]));
            Assert.Null(Comp.TryGet(c[0], c[1]));
            Assert.Null(Comp.TryGet(c[2], c[0]));
        }

        [Fact]
        public void J20_RimPsychePersonalitiesShiftBaselinesAndConversations()
        {
            using var settings = new SettingsScope();
            Settings.UpdateIntervalTicks = 1;
            Settings.EnableSabotage = false;
            using var c = new Colonists("Psy", "Pia", "Pol", "Pam");
            foreach (Pawn p in new[] { c[0], c[1] })
            {
                // Attaches a psyche with high tension and competitiveness to c[0] and c[1] only.
                // c[2] and c[3] have no psyche and serve as the pair that should not change.
                CompPsyche psyche = new CompPsyche { parent = p };
                psyche.personality.values["Rimpsyche_Tension"] = 100f;
                psyche.personality.values["Rimpsyche_Competitiveness"] = 100f;
                p.AllComps.Add(psyche);
            }

            Find.TickManager.DoTicks(1);
            Assert.True(Comp.TryGet(c[0], c[1]).Rivalry > 0f);
            Assert.Equal(0f, Comp.TryGet(c[2], c[3]).Rivalry);

            InteractionWorker_StartConversation talk = new InteractionWorker_StartConversation();
            // The first call passes positive values and must record a good match; the second
            // passes zero and negative values and must record a clash.
            talk.InteractionHook(c[0], c[2], 1f, 2f, 4f);
            talk.InteractionHook(c[1], c[3], 0f, -3f, -1f);
            Assert.NotNull(Memory(c[0], c[2], "personality clicked"));
            Assert.NotNull(Memory(c[1], c[3], "personality clash"));
        }

        [Fact]
        public void J21_IntimacyHookRecordsSharedIntimacy()
        {
            using var c = new Colonists("Ivy", "Ian");

            // The cross-mod lovin hook alone must record intimacy for the pair.
            SexUtilities.ApplyLovinThoughts(c[0], c[1]);

            Assert.NotNull(Memory(c[0], c[1], "shared intimacy"));
        }

        [Fact]
        public void J22_RimTalkGetsRecentHistoryAsVariableAndSection()
        {
            using var c = new Colonists("Rae", "Rob");
            RimTalkPromptAPI.PawnVariable variable = RimTalkPromptAPI.PawnVariables["rimrelations_recent_history"];
            ContextHookRegistry.PawnSection section = ContextHookRegistry.PawnSections.Single(s => s.id == "RimRelations");
            Assert.Equal(ContextHookRegistry.InjectPosition.After, section.position);
            Assert.Equal(ContextCategories.Pawn.Social, section.category);
            // Before any memory exists, the section provider returns an empty string.
            Assert.Equal("", section.provider(c[0]));

            RimRelationsApi.TryRecordHelpfulEvent(c[1], c[0], RimRelationsApi.MemoryLabels.TreatedMe, 5f);

            // c[1] treats c[0]. From c[0]'s side, both the variable and the section text begin
            // with the other pawn's name; the section also adds its own heading.
            Assert.StartsWith("Rob: ", variable.provider(c[0]));
            Assert.StartsWith("RimRelations recent social history: Rob: ", section.provider(c[0]));
        }

        [Fact]
        public void J23_NewMemoryIsSpokenToThePlayLogOncePerCooldown()
        {
            using var c = new Colonists("Spe", "Sky");
            // New entries are counted from here. The Take below assumes AllEntries lists the
            // newest entries first.
            int before = Find.PlayLog.AllEntries.Count;

            TendUtility.DoTend(c[0], c[1]);
            // Two memories for the same pair in a row, yet only one speech line may appear because
            // of the cooldown.
            RimRelationsApi.TryRecordHelpfulEvent(c[0], c[1], RimRelationsApi.MemoryLabels.FedMe, 5f);

            List<RimRelationsSpeechLogEntry> lines = Find.PlayLog.AllEntries.Take(Find.PlayLog.AllEntries.Count - before).OfType<RimRelationsSpeechLogEntry>().ToList();
            RimRelationsSpeechLogEntry line = Assert.Single(lines);
            // The line is worded from the point of view of the patient c[1], and it concerns both
            // pawns.
            Assert.Equal("Careful hands. Thank you.", line.ToGameStringFromPOV(c[1]));
            Assert.True(line.Concerns(c[0]) && line.Concerns(c[1]));
        }

        [Fact]
        public void J24_BondIsNamedAfterTheHighestMatchingPattern()
        {
            using var c = new Colonists("Pat", "Pim");
            BondProfile p = Comp.GetOrCreate(c[0], c[1]);

            // A fresh profile has no matching pattern and returns a translation key. After trust
            // is raised to 25 the label becomes the literal text of the matched pattern.
            Assert.Equal("RR_UnsettledBond", p.SummaryLabel);
            p.Trust = 25f;
            Assert.Equal("Trusted allies", p.SummaryLabel);
        }

        [Fact]
        public void J25_ComponentAndSpeechLinesSaveAndLoad()
        {
            using var c = new Colonists("Sav", "Sue");
            BondProfile p = Comp.GetOrCreate(c[0], c[1]);
            p.Trust = 12.5f;
            p.AddMemory("hit me", -2f, c[0], c[1]);
            // A separate PlayLog holding one speech entry, saved next to the component to check
            // that the entry type survives save and load.
            PlayLog log = new PlayLog();
            log.Add(new RimRelationsSpeechLogEntry(c[1], c[0], "Watch it."));
            string file = Path.Combine(Path.GetTempPath(), "rimrelations-save-" + Guid.NewGuid() + ".xml");

            // Saves the component and the log to a temporary file with a unique name, then loads
            // both into fresh objects. The file is deleted in finally, even if loading fails.
            Scribe.saver.InitSaving(file, "game");
            Comp.ExposeData();
            Scribe_Deep.Look(ref log, "playLog");
            Scribe.saver.FinalizeSaving();
            RimRelationsComponent loaded = new RimRelationsComponent(Current.Game);
            PlayLog loadedLog = null;
            Scribe.loader.InitLoading(file);
            try { loaded.ExposeData(); Scribe_Deep.Look(ref loadedLog, "playLog"); }
            finally { Scribe.loader.FinalizeLoading(); File.Delete(file); }

            // Looked up in reverse order on the loaded component. Trust, resentment and the last
            // memory's label, actor id and target id must all survive the round trip.
            BondProfile back = loaded.TryGet(c[1], c[0]);
            Assert.Equal(p.Trust, back.Trust);
            Assert.Equal(p.HiddenResentment, back.HiddenResentment);
            SocialMemoryEntry m = back.Memories.Last();
            Assert.Equal(("hit me", c[0].thingIDNumber, c[1].thingIDNumber), (m.Label, m.ActorPawnId, m.TargetPawnId));
            RimRelationsSpeechLogEntry line = Assert.IsType<RimRelationsSpeechLogEntry>(Assert.Single(loadedLog.AllEntries));
            Assert.Equal("Watch it.", line.ToString());
            Assert.True(line.Concerns(c[1]));
        }
    }
}
