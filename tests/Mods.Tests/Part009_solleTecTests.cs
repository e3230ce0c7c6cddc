/*
 * Drives the solleTec prisoner mod on the shared host and checks the state it keeps for
 * unrecruitable captives. Capture makes an enemy prisoner the way the host does, which gives it a
 * crack hediff and an entry in LoserCatalog's private loserDictionary keyed by thingIDNumber. The
 * tests read and set that entry's private fields by name through Harmony's Traverse to put the
 * captive into a given state. They then move time with the tick manager or call host and mod
 * methods, often private ones through AccessTools. The catalog, the quest, truce and rancor
 * dictionaries, the factions and the map are shared by all tests, so each test removes what it
 * added in a finally block.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part009_solleTecTests
    {
        private readonly HostFixture host;
        public Part009_solleTecTests(HostFixture host) { this.host = host; }

        private static readonly System.Type ToolType = AccessTools.TypeByName("solleTec.Tool");
        /// <summary>
        /// Read through Traverse on every use because the dictionary is a private static field of
        /// LoserCatalog; its values are the per-pawn memos.
        /// </summary>
        private static IDictionary Catalog => Traverse.Create(typeof(solleTec.LoserCatalog)).Field("loserDictionary").GetValue<IDictionary>();
        private static HediffDef Crack => DefDatabase<HediffDef>.GetNamed("KUKKOLO_Crack_Of_Unwaveringly_Loyal");
        private static object Memo(Pawn p) => Catalog.Contains(p.thingIDNumber) ? Catalog[p.thingIDNumber] : null;
        private static T MemoField<T>(Pawn p, string name) => Traverse.Create(Memo(p)).Field(name).GetValue<T>();
        /// <summary>
        /// Writing a memo field directly skips whatever the mod would do to reach that value, so
        /// where a test needs the hediff to agree, it sets the hediff severity too (J14, J17).
        /// </summary>
        private static void SetMemo(Pawn p, string name, object value) => Traverse.Create(Memo(p)).Field(name).SetValue(value);

        /// <summary>
        /// Looked up by name, so every test and every call gets the same faction. The first call
        /// builds it with one combat group of colonists, which raids and recapture operations need,
        /// and lowers its goodwill with the player by 100 so it is hostile.
        /// </summary>
        private static Faction Enemy()
        {
            Faction f = Find.FactionManager.AllFactionsListForReading.FirstOrDefault(x => x.Name == "Part009 raiders");
            if (f != null) return f;
            PawnGroupMaker combat = new PawnGroupMaker { kindDef = PawnGroupKindDefOf.Combat, options = { new PawnGenOption { kind = PawnKindDefOf.Colonist } } };
            f = new Faction { def = new FactionDef { defName = "Part009Raiders", label = "raiders", pawnGroupMakers = new List<PawnGroupMaker> { combat } }, Name = "Part009 raiders" };
            Find.FactionManager.Add(f);
            f.TryAffectGoodwillWith(Faction.OfPlayer, -100);
            return f;
        }

        private Pawn Spawn(Faction faction, Gender gender = Gender.Male)
        {
            // Every pawn spawned here lands on the same cell, five east and five north of the map
            // centre, so in J22 raiders, corpses and captives stand together.
            Pawn p = PawnGenerator.GeneratePawn(new PawnGenerationRequest(PawnKindDefOf.Colonist, faction) { FixedGender = gender });
            GenSpawn.Spawn(p, host.Map.Center + new IntVec3(5, 0, 5), host.Map);
            return p;
        }

        /// <summary>An unrecruitable enemy captured by a colonist the way the host does it: its take-to-bed job makes it a prisoner.</summary>
        private Pawn Capture()
        {
            Pawn p = Spawn(Enemy());
            // Recruitable is cleared before the prisoner is made, because only unrecruitable
            // takees get the crack and a catalog entry; J1 checks the recruitable case.
            p.guest.Recruitable = false;
            JobDriver_TakeToBed driver = new JobDriver_TakeToBed { pawn = host.Colonist("Alice"), job = new Job(null, p) };
            // CheckMakeTakeePrisoner is private, so it is called by reflection on a driver whose
            // pawn is Alice and whose TargetA is the takee.
            AccessTools.Method(typeof(JobDriver_TakeToBed), "CheckMakeTakeePrisoner").Invoke(driver, null);
            return p;
        }

        /// <summary>
        /// Removes the catalog entry and then despawns. A null pawn or a pawn with no entry is
        /// passed over, so the same helper clears recruitable pawns and raiders.
        /// </summary>
        private static void CleanUp(params Pawn[] pawns)
        {
            foreach (Pawn p in pawns)
            {
                if (p == null) continue;
                Catalog.Remove(p.thingIDNumber);
                if (p.Spawned) p.DeSpawn();
            }
        }

        private static Hediff CrackOf(Pawn p) => p.health.hediffSet.GetFirstHediffOfDef(Crack);

        /// <summary>
        /// Builds a one-stage thought def that exists only in memory, not in DefDatabase, with the
        /// given mood and a duration of days (1 by default).
        /// </summary>
        private static ThoughtDef MoodThought(string name, float mood, float days = 1f) =>
            new ThoughtDef { defName = name, label = name, durationDays = days, stages = new List<ThoughtStage> { new ThoughtStage { label = name, baseMoodEffect = mood } } };

        [Fact]
        public void J1_CaptureGivesUnrecruitablePrisonerTheCrack()
        {
            Pawn p = Capture();
            try
            {
                Assert.True(p.IsPrisonerOfColony);
                Hediff crack = CrackOf(p);
                Assert.IsType<solleTec.KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal>(crack);
                // A fresh capture starts at severity 0.001 on the brain, with one or two symptoms
                // recorded in the memo.
                Assert.Equal(0.001f, crack.Severity, 4);
                Assert.Equal("Brain", crack.Part?.def.defName);
                int symptoms = MemoField<IEnumerable>(p, "symptoms").Cast<object>().Count();
                Assert.InRange(symptoms, 1, 2);
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J1_RecruitablePrisonerGetsNoCrack()
        {
            Pawn p = Spawn(Enemy());
            p.guest.Recruitable = true;
            try
            {
                // The same private capture step as Capture, but with Recruitable left true, so
                // neither a crack nor a memo is made.
                AccessTools.Method(typeof(JobDriver_TakeToBed), "CheckMakeTakeePrisoner").Invoke(new JobDriver_TakeToBed { pawn = host.Colonist("Alice"), job = new Job(null, p) }, null);
                Assert.True(p.IsPrisonerOfColony);
                Assert.Null(CrackOf(p));
                Assert.Null(Memo(p));
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J2_GeneratorMakesSomeYoungWomenUnrecruitableButNoMen()
        {
            // Seeding Unity's random makes the twenty draws per gender repeat from run to run, so
            // finding at least one unrecruitable woman does not depend on chance.
            UnityEngine.Random.InitState(9);
            List<Pawn> women = Enumerable.Range(0, 20).Select(_ => PawnGenerator.GeneratePawn(new PawnGenerationRequest(PawnKindDefOf.Colonist, Enemy()) { FixedGender = Gender.Female, FixedBiologicalAge = 20f })).ToList();
            List<Pawn> men = Enumerable.Range(0, 20).Select(_ => PawnGenerator.GeneratePawn(new PawnGenerationRequest(PawnKindDefOf.Colonist, Enemy()) { FixedGender = Gender.Male, FixedBiologicalAge = 20f })).ToList();
            Assert.Contains(women, w => !w.guest.Recruitable);
            Assert.All(men, m => Assert.True(m.guest.Recruitable));
        }

        [Fact]
        public void J3_RecruitabilityFollowsDefeat()
        {
            Pawn p = Capture();
            try
            {
                // Setting Recruitable to true does not stick while the memo's defeat is false,
                // because the getter follows defeat and not the value set.
                p.guest.Recruitable = true;
                Assert.False(p.guest.Recruitable);
                SetMemo(p, "defeat", true);
                Assert.True(p.guest.Recruitable);
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J4_MiserablePrisonerCrackRisesEveryHour()
        {
            Pawn p = Capture();
            try
            {
                p.needs.mood.thoughts.memories.TryGainMemory(MoodThought("Part009_Misery", -60f));
                float before = MemoField<float>(p, "severity");
                // 2600 ticks pass one in-game hour of 2500 ticks, so at least one hourly check
                // runs; at mood -60 both the memo severity and the hediff end above the starting
                // value.
                Find.TickManager.DoTicks(2600);
                Assert.True(MemoField<float>(p, "severity") > before);
                Assert.True(CrackOf(p).Severity > before);
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J4_ContentPrisonerCrackFallsEveryHour()
        {
            Pawn p = Capture();
            try
            {
                // Only the memo is set to 0.5 here, so the fall is read from the memo and not from
                // the hediff.
                SetMemo(p, "severity", 0.5f);
                p.needs.mood.thoughts.memories.TryGainMemory(MoodThought("Part009_Content", 60f));
                Find.TickManager.DoTicks(2600);
                Assert.True(MemoField<float>(p, "severity") < 0.5f);
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J5_BadMemoryRaisesCrack()
        {
            Pawn p = Capture();
            try
            {
                float before = CrackOf(p).Severity;
                p.needs.mood.thoughts.memories.TryGainMemory(MoodThought("Part009_FriendDied", -10f));
                // A -10 mood memory raises the crack at once, with no ticks, by at least 0.10 ×
                // 0.5 = 0.05, and the hediff and memo severities stay equal.
                Assert.True(CrackOf(p).Severity >= before + 0.10f * 0.5f);
                Assert.Equal(CrackOf(p).Severity, MemoField<float>(p, "severity"));
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J5_StrongOpinionOfRecordedEnemyIsBlocked()
        {
            Pawn p = Capture();
            Pawn bob = host.Colonist("Bob"), alice = host.Colonist("Alice");
            try
            {
                // Bob is put in the memo's enmaID list, so the same +120 opinion memory is
                // accepted about Alice but refused about Bob.
                MemoField<List<int>>(p, "enmaID").Add(bob.thingIDNumber);
                ThoughtDef adore = new ThoughtDef { defName = "Part009_Adore", label = "adore", thoughtClass = typeof(Thought_MemorySocial), durationDays = 1f, stages = new List<ThoughtStage> { new ThoughtStage { label = "adore", baseOpinionOffset = 120f } } };
                p.needs.mood.thoughts.memories.TryGainMemory(adore, bob);
                p.needs.mood.thoughts.memories.TryGainMemory(adore, alice);
                Assert.Equal(new[] { alice }, p.needs.mood.thoughts.memories.Memories.Where(m => m.def == adore).Select(m => m.otherPawn));
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J6_ExtremeBreakRaisesCrack()
        {
            Pawn p = Capture();
            try
            {
                float before = CrackOf(p).Severity;
                MentalBreakDef breakDef = new MentalBreakDef { defName = "Part009_Break", intensity = MentalBreakIntensity.Extreme, mentalState = DefDatabase<MentalStateDef>.GetNamed("Wander_Sad") };
                // The third argument forces the break; an extreme break raises the crack by at
                // least 0.08 × 0.5 = 0.04.
                Assert.True(breakDef.Worker.TryStart(p, "test", true));
                Assert.True(CrackOf(p).Severity >= before + 0.08f * 0.5f);
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J7_WardenEducationBeatsPrisonerWithoutBloodAndRaisesCrack()
        {
            Pawn p = Capture();
            Pawn warden = host.Colonist("Bob");
            try
            {
                p.guest.interactionMode = DefDatabase<PrisonerInteractionModeDef>.GetNamed("KUKKOLO_EducationMode");
                Job job = ((WorkGiver_Scanner)DefDatabase<WorkGiverDef>.GetNamed("KUKKOLO_Warden_Education").Worker).JobOnThing(warden, p);
                Assert.Equal("KUKKOLO_PrisonerEducation", job.def.defName);
                float before = CrackOf(p).Severity;
                // mentalTtoughness scales the gain: the finished education must add exactly 0.03
                // times it, e.g. 0.03 × 1.2 = 0.036 for a toughness of 1.2.
                float toughness = ((HediffWithComps)CrackOf(p)).comps.OfType<solleTec.KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal>().First().mentalTtoughness;
                int blood = host.Map.listerThings.AllThings.Count(t => t.def.defName == "Filth_Blood");
                warden.jobs.StartJob(job);
                Assert.IsType<solleTec.JobDriver_PrisonerEducation>(warden.jobs.curDriver);
                // Ticks one at a time, at most 3000, until the job ends, so severity is read right
                // after the job without further ticks.
                for (int i = 0; i < 3000 && warden.CurJob == job; i++) Find.TickManager.DoTicks(1);
                Assert.Null(warden.CurJob);
                Assert.Equal(before + 0.03f * toughness, CrackOf(p).Severity, 4);
                // The count of Filth_Blood is unchanged, so the beating leaves no blood.
                Assert.Equal(blood, host.Map.listerThings.AllThings.Count(t => t.def.defName == "Filth_Blood"));
            }
            finally { p.mindState.mentalStateHandler.ClearMentalStateDirect(); CleanUp(p); warden.jobs.EndCurrentJob(JobCondition.InterruptForced); }
        }

        [Fact]
        public void J8_PrisonerBeatenInEducationResists()
        {
            Pawn p = Capture();
            Pawn warden = host.Colonist("Bob");
            try
            {
                // Only the warden's curJob is set and no driver runs. Being hit by a pawn whose
                // job is the education of this prisoner is what must start the resistance state.
                warden.jobs.curJob = new Job(DefDatabase<JobDef>.GetNamed("KUKKOLO_PrisonerEducation"), p);
                p.mindState.Notify_DamageTaken(new DamageInfo(DamageDefOf.Blunt, 1f, 0f, -1f, warden));
                Assert.Equal("KUKKOLO_Resistance", p.MentalStateDef?.defName);
                Assert.Equal("KUKKOLO_MentalState_Resistance", p.MentalState.GetType().Name);
            }
            finally { p.mindState.mentalStateHandler.ClearMentalStateDirect(); CleanUp(p); warden.jobs.curJob = null; }
        }

        [Fact]
        public void J9_FullCrackDefeatsThePrisoner()
        {
            Pawn p = Capture();
            try
            {
                // At full memo severity one hourly check defeats the prisoner: the crack hediff is
                // removed, resistance drops to 0, the prisoner becomes recruitable and a letter is
                // sent.
                SetMemo(p, "severity", 1f);
                int letters = Find.LetterStack.LettersListForReading.Count;
                Find.TickManager.DoTicks(2600);
                Assert.True(MemoField<bool>(p, "defeat"));
                Assert.Null(CrackOf(p));
                Assert.Equal(0f, p.guest.resistance);
                Assert.True(p.guest.Recruitable);
                Assert.True(Find.LetterStack.LettersListForReading.Count > letters);
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J10_RecruitedLoserGetsRancorTowardRecruiter()
        {
            Pawn p = Capture();
            Pawn warden = host.Colonist("Bob");
            try
            {
                SetMemo(p, "defeat", true);
                // DoRecruit is called directly with Bob as recruiter, and both out texts are
                // discarded.
                InteractionWorker_RecruitAttempt.DoRecruit(warden, p, out string _, out string _);
                Assert.Contains(p.needs.mood.thoughts.memories.Memories, m => m.def.defName == "KUKKOLO_RancorThought" && m.otherPawn == warden);
                Assert.Contains(warden.thingIDNumber, MemoField<List<int>>(p, "enmaID"));
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J11_DefeatedPawnCannotBeCounseled()
        {
            Pawn p = Capture();
            try
            {
                SetMemo(p, "defeat", true);
                Assert.Equal(0f, CompAbilityEffect_Counsel.ChanceForPawn(p));
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J11_CounseledLoserStartsInsultingSpreeAtCounselor()
        {
            Pawn p = Capture();
            Pawn counselor = host.Colonist("Bob");
            try
            {
                SetMemo(p, "defeat", true);
                ThoughtDef failed = MoodThought("Part009_CounselFailed", -5f);
                p.needs.mood.thoughts.memories.TryGainMemory(failed, counselor);
                // The failed-counsel memory about Bob is given first. The comp is then built by
                // hand, with a parent ability owned by Bob and that thought as
                // failedThoughtRecipient.
                CompAbilityEffect_Counsel comp = new CompAbilityEffect_Counsel { parent = new Ability(counselor, new AbilityDef { defName = "Part009_Counsel" }), props = new CompProperties_AbilityEffect { failedThoughtRecipient = failed } };
                comp.Apply(p, LocalTargetInfo.Invalid);
                MentalState_TargetedInsultingSpree spree = Assert.IsType<MentalState_TargetedInsultingSpree>(p.MentalState);
                Assert.Equal(counselor, spree.target);
            }
            finally { p.mindState.mentalStateHandler.ClearMentalStateDirect(); CleanUp(p); }
        }

        [Fact]
        public void J13_BrainwipeDefeatsAndClearsCrack()
        {
            Pawn p = Capture();
            try
            {
                CrackOf(p).Severity = 0.5f;
                // ApplyOutcome is private, so it is invoked with null followed by Alice and the
                // prisoner. The crack hediff stays but at 0, and the memo severity is 0 too.
                AccessTools.Method(typeof(Verse.AI.Group.PsychicRitualToil_Brainwipe), "ApplyOutcome").Invoke(new Verse.AI.Group.PsychicRitualToil_Brainwipe(), new object[] { null, host.Colonist("Alice"), p });
                Assert.True(MemoField<bool>(p, "defeat"));
                Assert.Equal(0f, CrackOf(p).Severity);
                Assert.Equal(0f, MemoField<float>(p, "severity"));
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J15_AcceptedLoserWhoLostSymptomsHasNightmaresInSleep()
        {
            Pawn p = Capture();
            Pawn warden = host.Colonist("Bob");
            try
            {
                SetMemo(p, "defeat", true);
                InteractionWorker_RecruitAttempt.DoRecruit(warden, p, out string _, out string _);
                Assert.True(MemoField<bool>(p, "accepted"));
                int checktime = Traverse.Create(Find.Game.GetComponent<solleTec.LoserCatalog>()).Property("checktime").GetValue<int>();
                // Waits until just past the next tick whose time of day matches checktime. For
                // example, checktime 1000 at tick 61500 gives ((1000 − 61500) % 60000 + 60000) %
                // 60000 + 1 = 59501 ticks, landing on 121001; the double modulo keeps the wait
                // positive when checktime is earlier.
                Find.TickManager.DoTicks(((checktime - Find.TickManager.TicksGame) % 60000 + 60000) % 60000 + 1);
                Assert.True(MemoField<bool>(p, "erased"));
                Assert.True(MemoField<bool>(p, "erasedTrait"));

                // A lay-down driver marked asleep is set as the current driver without starting a
                // job, so the sleep handling runs for it; after 60 ticks a bestow mote exists and
                // the report reads as a nightmare.
                JobDriver_LayDown sleep = new JobDriver_LayDown { pawn = p, job = new Job(null, p), asleep = true };
                p.jobs.curDriver = sleep;
                Find.TickManager.DoTicks(60);
                Assert.Contains(host.Map.listerThings.AllThings, t => t.def.defName == "KUKKOLO_Mote_Bestow");
                Assert.Equal("KUKKOLO_Nightmare", sleep.GetReport());
                p.needs.rest.CurLevel = 0.5f;
                p.needs.rest.TickResting(1f);
                // One tick of rest from 0.5 gains only half of 0.005714286.
                Assert.Equal(0.5f + 0.005714286f / 2f, p.needs.rest.CurLevel, 5);
            }
            finally
            {
                // The driver was set by hand, so it is unset before cleanup, and the bestow motes,
                // which no helper tracks, are destroyed.
                p.jobs.curDriver = null;
                foreach (Thing mote in host.Map.listerThings.AllThings.Where(t => t.def.defName == "KUKKOLO_Mote_Bestow").ToList()) mote.Destroy();
                CleanUp(p);
            }
        }

        [Fact]
        public void J16_CharacterCardOfLoserWhoseSymptomsCameBackIsBloodied()
        {
            Pawn p = Capture();
            try
            {
                // NewFrame starts a fresh list of recorded draw calls, so Frame holds only what
                // the next DoLeftSection call draws.
                UnityEngine.GUIRecord.NewFrame();
                CharacterCardUtility.DoLeftSection(new UnityEngine.Rect(0f, 0f, 400f, 400f), new UnityEngine.Rect(0f, 0f, 200f, 400f), p);
                Assert.DoesNotContain(UnityEngine.GUIRecord.Frame, d => d.kind == "Texture" && d.text == "Blood");
                SetMemo(p, "erasedTrait", true);
                UnityEngine.GUIRecord.NewFrame();
                CharacterCardUtility.DoLeftSection(new UnityEngine.Rect(0f, 0f, 400f, 400f), new UnityEngine.Rect(0f, 0f, 200f, 400f), p);
                Assert.Contains(UnityEngine.GUIRecord.Frame, d => d.kind == "Texture" && d.text == "Blood");
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J17_CatalogTickStartsDuressQuestForBrokenCapableCaptive()
        {
            Pawn p = Capture();
            try
            {
                // Marks the captive as capable and as belonging to the enemy faction, and brings
                // the memo and the hediff to 0.95 together.
                SetMemo(p, "capable", true);
                SetMemo(p, "faction", Enemy());
                SetMemo(p, "severity", 0.95f);
                CrackOf(p).Severity = 0.95f;
                Quest quest = null;
                for (int i = 0; i < 6 && quest == null; i++)
                {
                    // Jumps to the next multiple of 10000 ticks each time: from tick 123456 it
                    // moves 6544 ticks to 130000, and it moves a full 10000 when already on a
                    // multiple. Up to six tries allow for the quest not starting at the first.
                    Find.TickManager.DoTicks(10000 - Find.TickManager.TicksGame % 10000);
                    quest = Find.QuestManager.QuestsListForReading.LastOrDefault(q => q.root?.defName == "KUKKOLO_DuressRequest");
                }
                Assert.NotNull(quest);
                Assert.Equal(p, quest.AccepterPawn);
                Assert.Contains(Find.LetterStack.LettersListForReading, l => l is ChoiceLetter c && c.quest == quest);
                // The quest is removed so that later tests, which take the last quest in the list,
                // find their own.
                Find.QuestManager.Remove(quest);
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J18_ReleasingDuressCaptiveSurrendersAndStartsTruce()
        {
            Pawn p = Capture();
            // truceTermsDictionary is a private static field mapping a faction def name to an int
            // tick that the test compares with TicksGame.
            IDictionary truce = Traverse.Create(AccessTools.TypeByName("solleTec.KUKKOLO_DuressRequest")).Field("truceTermsDictionary").GetValue<IDictionary>();
            Quest quest = null;
            try
            {
                // StartQuest is static and private and takes only the captive.
                AccessTools.Method("solleTec.KUKKOLO_DuressRequest:StartQuest").Invoke(null, new object[] { p });
                quest = Find.QuestManager.QuestsListForReading.Last();
                Assert.Equal(QuestState.Ongoing, quest.State);
                // Clearing guest status releases the prisoner, and passing it to the world ends
                // the quest in success, starts a truce with the enemy that reaches past now, and
                // sends the released letter.
                p.guest.SetGuestStatus(null);
                Find.WorldPawns.PassToWorld(p);
                Assert.Equal(QuestState.EndedSuccess, quest.State);
                Assert.True((int)truce[Enemy().def.defName] > Find.TickManager.TicksGame);
                Assert.Contains(Find.LetterStack.LettersListForReading, l => l.label.RawText == "KUKKOLO_Letter_PrisonerReleased_label");
            }
            finally { truce.Remove(Enemy().def.defName); Find.QuestManager.Remove(quest); Find.WorldPawns.RemovePawn(p); CleanUp(p); }
        }

        [Fact]
        public void J18_CaravanHandsCaptiveBackAtItsSettlement()
        {
            Pawn p = Capture();
            Quest quest = null;
            try
            {
                AccessTools.Method("solleTec.KUKKOLO_DuressRequest:StartQuest").Invoke(null, new object[] { p });
                quest = Find.QuestManager.QuestsListForReading.Last();
                // The settlement exists only in memory on tile 7 with the enemy faction; it is not
                // added to the world objects.
                RimWorld.Planet.Settlement settlement = new RimWorld.Planet.Settlement { Tile = 7, Label = "raider camp" };
                settlement.SetFaction(Enemy());
                RimWorld.Planet.Caravan caravan = new RimWorld.Planet.Caravan();
                caravan.pawns.TryAdd(p);
                FloatMenuOption option = settlement.GetFloatMenuOptions(caravan).Single(o => o.Label == "KUKKOLO_RepatriationPrisoner_label");
                // Running the option sets the caravan's arrival action, which is then called by
                // hand in place of travel.
                option.action();
                caravan.arrivalAction.Arrived(caravan);
                Assert.Equal(QuestState.EndedSuccess, quest.State);
                Assert.DoesNotContain(p, caravan.PawnsListForReading);
            }
            finally { Find.QuestManager.Remove(quest); Traverse.Create(AccessTools.TypeByName("solleTec.KUKKOLO_DuressRequest")).Field("truceTermsDictionary").GetValue<IDictionary>().Remove(Enemy().def.defName); CleanUp(p); }
        }

        [Fact]
        public void J18_BanishingCaptiveFromCaravanSurrendersIt()
        {
            Pawn p = Capture();
            Quest quest = null;
            Dialog_MessageBox box = null;
            try
            {
                AccessTools.Method("solleTec.KUKKOLO_DuressRequest:StartQuest").Invoke(null, new object[] { p });
                quest = Find.QuestManager.QuestsListForReading.Last();
                RimWorld.Planet.Caravan caravan = new RimWorld.Planet.Caravan();
                caravan.pawns.TryAdd(p);
                PawnBanishUtility.ShowBanishPawnConfirmationDialog(p);
                box = Find.WindowStack.Windows.OfType<Dialog_MessageBox>().Last();
                // Draws the dialog and clicks its Confirm button, as a player confirming the
                // banishment would.
                HostFixture.Draw(box);
                HostFixture.Click(box, "Confirm");
                Assert.Equal(QuestState.EndedSuccess, quest.State);
                Assert.DoesNotContain(p, caravan.PawnsListForReading);
                Assert.Null(p.Faction);
                Assert.Contains(Find.LetterStack.LettersListForReading, l => l is ChoiceLetter c && c.quest == quest && c.text.RawText.StartsWith("KUKKOLO_Letter_PrisonerReleased3_description"));
            }
            finally { if (box != null) Find.WindowStack.TryRemove(box); Find.QuestManager.Remove(quest); Traverse.Create(AccessTools.TypeByName("solleTec.KUKKOLO_DuressRequest")).Field("truceTermsDictionary").GetValue<IDictionary>().Remove(Enemy().def.defName); CleanUp(p); }
        }

        [Fact]
        public void J18_PodLaunchedAtCaptivesSettlementSurrendersIt()
        {
            Pawn p = Capture();
            Quest quest = null;
            RimWorld.Planet.Settlement settlement = new RimWorld.Planet.Settlement { Tile = 9, Label = "raider camp" };
            // The launch patch keeps static caches. expirationDate is zeroed before options are
            // asked for, and in finally it is zeroed again and primePrisoners and
            // settlementsTileNumbersCash are cleared, so nothing cached here reaches another test.
            Traverse cache = Traverse.Create(AccessTools.TypeByName("solleTec.Patch_CompLaunchable"));
            try
            {
                AccessTools.Method("solleTec.KUKKOLO_DuressRequest:StartQuest").Invoke(null, new object[] { p });
                quest = Find.QuestManager.QuestsListForReading.Last();
                settlement.SetFaction(Enemy());
                Find.WorldObjects.Add(settlement);
                // A minimal in-memory pod def with transporter and launchable comps, whose
                // container then holds the captive.
                ThingDef podDef = new ThingDef { defName = "Part009_Pod", thingClass = typeof(ThingWithComps) };
                podDef.comps.Add(new CompProperties(typeof(CompTransporter)));
                podDef.comps.Add(new CompProperties(typeof(CompLaunchable)));
                ThingWithComps pod = (ThingWithComps)ThingMaker.MakeThing(podDef);
                pod.GetComp<CompTransporter>().innerContainer.TryAdd(p);
                cache.Field("expirationDate").SetValue(0);
                // Launching at tile 9, where the captive's own faction has a settlement, offers
                // exactly one option: the release by pod.
                FloatMenuOption option = pod.GetComp<CompLaunchable>().GetTransportPodsFloatMenuOptionsAt(9).Single();
                Assert.StartsWith("KUKKOLO_PrisonerReleasedByPod", option.Label);
                option.action();
                Assert.Equal(QuestState.EndedSuccess, quest.State);
            }
            finally
            {
                cache.Field("expirationDate").SetValue(0); cache.Field("primePrisoners").GetValue<List<Pawn>>().Clear(); cache.Field("settlementsTileNumbersCash").GetValue<List<int>>().Clear();
                Find.WorldObjects.Remove(settlement); Find.QuestManager.Remove(quest);
                Traverse.Create(AccessTools.TypeByName("solleTec.KUKKOLO_DuressRequest")).Field("truceTermsDictionary").GetValue<IDictionary>().Remove(Enemy().def.defName); CleanUp(p);
            }
        }

        [Fact]
        public void J18_PodsArrivingWithCaptiveHideTheContentsLostMessage()
        {
            Pawn p = Capture();
            Quest quest = null;
            try
            {
                AccessTools.Method("solleTec.KUKKOLO_DuressRequest:StartQuest").Invoke(null, new object[] { p });
                quest = Find.QuestManager.QuestsListForReading.Last();
                RimWorld.Planet.TravelingTransportPods travel = new RimWorld.Planet.TravelingTransportPods { destinationTile = 9 };
                ActiveDropPodInfo info = new ActiveDropPodInfo();
                info.innerContainer.TryAdd(p);
                Traverse.Create(travel).Field("pods").GetValue<List<ActiveDropPodInfo>>().Add(info);
                int shown = Messages.Shown.Count;
                // Arrived is private. With the captive aboard it shows no message at all, and once
                // the captive is taken out the usual arrived-and-lost message appears.
                AccessTools.Method(typeof(RimWorld.Planet.TravelingTransportPods), "Arrived").Invoke(travel, null);
                Assert.Equal(shown, Messages.Shown.Count);
                info.innerContainer.Remove(p);
                AccessTools.Method(typeof(RimWorld.Planet.TravelingTransportPods), "Arrived").Invoke(travel, null);
                Assert.Equal("MessageTransportPodsArrivedAndLost", Messages.Shown.Last().text);
            }
            finally { Find.QuestManager.Remove(quest); CleanUp(p); }
        }

        [Fact]
        public void J18_UnacceptedLoserPassedToWorldIsKeptForRecapture()
        {
            Pawn p = Capture();
            try
            {
                p.DeSpawn();
                // Even in Discard mode the world keeps a loser that was never accepted, and the
                // memo marks it as recaptured.
                Find.WorldPawns.PassToWorld(p, RimWorld.Planet.PawnDiscardDecideMode.Discard);
                Assert.True(Find.WorldPawns.Contains(p));
                Assert.True(MemoField<bool>(p, "recaptured"));
            }
            finally { Find.WorldPawns.RemovePawn(p); CleanUp(p); }
        }

        [Fact]
        public void J19_RancorCutsGoodwillGains()
        {
            Faction enemy = Enemy();
            IDictionary rancor = Traverse.Create(AccessTools.TypeByName("solleTec.KUKKOLO_DuressRequest")).Field("rancorTermsDictionary").GetValue<IDictionary>();
            int before = Faction.OfPlayer.GoodwillWith(enemy);
            try
            {
                // A rancor lasting 36000000 ticks from now (600 days of 60000 ticks) keeps a +50
                // goodwill gain between 0 and 5; finally removes the rancor and undoes the
                // goodwill change.
                rancor[enemy.def.defName] = Find.TickManager.TicksGame + 36000000;
                Faction.OfPlayer.TryAffectGoodwillWith(enemy, 50);
                Assert.InRange(Faction.OfPlayer.GoodwillWith(enemy) - before, 0, 5);
            }
            finally { rancor.Remove(enemy.def.defName); Faction.OfPlayer.TryAffectGoodwillWith(enemy, before - Faction.OfPlayer.GoodwillWith(enemy)); }
        }

        [Fact]
        public void J12_SavedLoserIsWrittenWithOriginFactionAndRestored()
        {
            Pawn p = Capture();
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "part009-save-" + p.thingIDNumber + ".xml");
            try
            {
                // The memo records the enemy as origin and the player as faction, while the pawn
                // itself joins the player.
                SetMemo(p, "defeat", true);
                SetMemo(p, "origin", Enemy());
                SetMemo(p, "faction", Faction.OfPlayer);
                p.SetFaction(Faction.OfPlayer);
                // SaveGame runs first, then the pawn alone is written deep into a temp file.
                // FinalizeSaving sits in an inner finally, so the saver is closed even if the
                // write throws.
                GameDataSaveLoader.SaveGame("part009");
                Scribe.saver.InitSaving(file, "savegame");
                try { Scribe_Deep.Look(ref p, "pawn"); }
                finally { Scribe.saver.FinalizeSaving(); }
                // The written file holds the origin faction's load ID, and writing leaves the
                // pawn's faction and recruitability as they were.
                Assert.Contains(Enemy().GetUniqueLoadID(), System.IO.File.ReadAllText(file));
                Assert.Equal(Faction.OfPlayer, p.Faction);
                Assert.True(p.guest.Recruitable);
            }
            finally { CleanUp(p); System.IO.File.Delete(file); }
        }

        [Fact]
        public void J14_BrainwashChairInvertsCrackInsteadOfBrainwashing()
        {
            Pawn p = Capture();
            try
            {
                SetMemo(p, "severity", 0.8f);
                CrackOf(p).Severity = 0.8f;
                JobDriver_WatchBrainwashTelevision driver = new JobDriver_WatchBrainwashTelevision { pawn = p };
                // BrainwashEffect is private. With a crack the pawn is left out of Brainwashed,
                // the crack at 0.8 ends between 0.05 and 0.05 + 0.05 × 1.5 = 0.125, and a
                // catatonic breakdown is added.
                AccessTools.Method(typeof(JobDriver_WatchBrainwashTelevision), "BrainwashEffect").Invoke(driver, null);
                Assert.DoesNotContain(p, JobDriver_WatchBrainwashTelevision.Brainwashed);
                Assert.InRange(CrackOf(p).Severity, 0.05f, 0.05f + 0.05f * 1.5f);
                Assert.True(p.health.hediffSet.HasHediff(HediffDefOf.CatatonicBreakdown));
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J14_BrainwashChairWorksOnPawnsWithoutCrack()
        {
            Pawn p = Spawn(Enemy());
            try
            {
                AccessTools.Method(typeof(JobDriver_WatchBrainwashTelevision), "BrainwashEffect").Invoke(new JobDriver_WatchBrainwashTelevision { pawn = p }, null);
                // A pawn with no crack is put in Brainwashed as usual.
                Assert.Contains(p, JobDriver_WatchBrainwashTelevision.Brainwashed);
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J25_DefRemoverCannotRemoveThePartsDefs()
        {
            // Removals are recorded as "DefType/defName"; only the in-memory thought's entry
            // appears, never the crack's.
            CherryPicker.CherryPickerUtility.RemoveDef(Crack);
            CherryPicker.CherryPickerUtility.RemoveDef(new ThoughtDef { defName = "Part009_Removable" });
            Assert.DoesNotContain("HediffDef/KUKKOLO_Crack_Of_Unwaveringly_Loyal", CherryPicker.CherryPickerUtility.actualRemovedDefs);
            Assert.Contains("ThoughtDef/Part009_Removable", CherryPicker.CherryPickerUtility.actualRemovedDefs);
        }

        [Fact]
        public void J19_RaidsSkipFactionsUnderTruce()
        {
            Faction enemy = Enemy();
            // A second hostile faction exists so that a raid has somewhere to come from while the
            // enemy is under a 1800000-tick (30-day) truce.
            Faction other = new Faction { def = new FactionDef { defName = "Part009OtherRaiders" }, Name = "Part009 other raiders" };
            Find.FactionManager.Add(other);
            other.TryAffectGoodwillWith(Faction.OfPlayer, -100);
            IDictionary truce = Traverse.Create(AccessTools.TypeByName("solleTec.KUKKOLO_DuressRequest")).Field("truceTermsDictionary").GetValue<IDictionary>();
            try
            {
                truce[enemy.def.defName] = Find.TickManager.TicksGame + 1800000;
                for (int i = 0; i < 10; i++)
                {
                    IncidentParms parms = new IncidentParms { target = host.Map };
                    // Ten tries, each with new parameters: every try must find a faction, never
                    // the one under truce, and always one hostile to the player.
                    Assert.True((bool)AccessTools.Method(typeof(IncidentWorker_RaidEnemy), "TryResolveRaidFaction").Invoke(new IncidentWorker_RaidEnemy(), new object[] { parms }));
                    Assert.NotEqual(enemy, parms.faction);
                    Assert.True(parms.faction.HostileTo(Faction.OfPlayer));
                }
            }
            finally { truce.Remove(enemy.def.defName); Find.FactionManager.AllFactionsListForReading.Remove(other); }
        }

        [Fact]
        public void J20_LeavingTraderWarnsOfComingRecapture()
        {
            Pawn p = Capture();
            // The trader faction exists only in memory and is never added to the faction manager.
            Faction traders = new Faction { def = new FactionDef { defName = "Part009Traders" }, Name = "Part009 traders" };
            try
            {
                SetMemo(p, "readyRecapture", true);
                SetMemo(p, "origin", Enemy());
                // A trade lord at the map centre; after 15000 ticks it has turned to leaving, and
                // leaving while a recapture is ready must open a warning naming both factions.
                Verse.AI.Group.Lord lord = Verse.AI.Group.LordMaker.MakeNewLord(traders, new LordJob_TradeWithColony(traders, host.Map.Center), host.Map);
                int windows = Find.WindowStack.Windows.Count;
                Find.TickManager.DoTicks(15000);
                Assert.IsType<LordToil_ExitMap>(lord.CurLordToil);
                Dialog_MessageBox warning = Find.WindowStack.Windows.OfType<Dialog_MessageBox>().LastOrDefault();
                Assert.NotNull(warning);
                // Translate gives the key followed by its arguments in parentheses, so the text
                // names the trader faction first and the origin second.
                Assert.Equal("KUKKOLO_CautionFromTrader(Part009 traders, Part009 raiders)", warning.text);
                host.Map.lordManager.RemoveLord(lord);
                warning.Close();
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J21_RevengeRaidComesWhileCaptiveIsStillHeld()
        {
            Pawn p = Capture();
            Traverse ready = Traverse.Create(typeof(solleTec.LoserCatalog)).Field("readyRecaptureTick");
            // Lists the pawns already present, so the raiders that arrive later can be told apart
            // and cleaned up.
            List<Pawn> before = host.Map.mapPawns.AllPawns.ToList();
            try
            {
                SetMemo(p, "capable", true);
                SetMemo(p, "readyRecapture", true);
                SetMemo(p, "faction", Enemy());
                // TicksGame is brought to at least 130000 so that readyRecaptureTick, set 125000
                // ticks in the past, stays positive; the test treats 0 as no raid pending.
                if (Find.TickManager.TicksGame < 130000) Find.TickManager.DoTicks(130000 - Find.TickManager.TicksGame);
                ready.SetValue(Find.TickManager.TicksGame - 125000);
                int threats = Find.StoryWatcher.statsRecord.numThreatBigs;
                // Steps to each following multiple of 10000 ticks, at most eight times, until
                // readyRecaptureTick is back at 0.
                for (int i = 0; i < 8 && ready.GetValue<int>() != 0; i++) Find.TickManager.DoTicks(10000 - Find.TickManager.TicksGame % 10000);
                Assert.Equal(0, ready.GetValue<int>());
                // Exactly one big threat is counted, at the current tick, and every pawn new to
                // the map is a hostile enemy standing on the map edge.
                Assert.Equal(threats + 1, Find.StoryWatcher.statsRecord.numThreatBigs);
                Assert.Equal(Find.TickManager.TicksGame, host.Map.storyState.LastThreatBigTick);
                List<Pawn> raiders = host.Map.mapPawns.AllPawns.Where(x => !before.Contains(x)).ToList();
                Assert.NotEmpty(raiders);
                Assert.All(raiders, r => Assert.True(r.Faction == Enemy() && r.HostileTo(Faction.OfPlayer) && r.Position.OnEdge(host.Map)));
            }
            finally { ready.SetValue(0); CleanUp(host.Map.mapPawns.AllPawns.Where(x => !before.Contains(x)).ToArray()); CleanUp(p); }
        }

        [Fact]
        public void J22_ColonistHittingRaiderBesideTwoCorpsesBringsRecaptureRaid()
        {
            Pawn p = Capture();
            List<Pawn> before = host.Map.mapPawns.AllPawns.ToList();
            Pawn raider = Spawn(Enemy());
            Pawn[] fallen = { Spawn(Enemy()), Spawn(Enemy()) };
            try
            {
                SetMemo(p, "readyRecapture", true);
                // Killing two enemies on the raider's own cell leaves corpses beside it; a
                // colonist hitting that raider then triggers the recapture.
                foreach (Pawn f in fallen) f.Kill(null);
                raider.TakeDamage(new DamageInfo(DamageDefOf.Blunt, 1f, 0f, -1f, host.Colonist("Alice")));
                Assert.True(MemoField<bool>(p, "doneRecapture"));
                List<Pawn> raiders = host.Map.mapPawns.AllPawns.Where(x => !before.Contains(x) && x != raider && x.Faction == Enemy()).ToList();
                Assert.NotEmpty(raiders);
                Verse.AI.Group.Lord lord = host.Map.lordManager.LordOf(raiders[0]);
                Assert.Equal("KUKKOLO_LordJob_OperationRecapture", lord.LordJob.GetType().Name);
                Assert.Equal("KUKKOLO_LordToil_OperationRecapture", lord.CurLordToil.GetType().Name);
                // Ten ticks let the lord hand out duties; the transitionToExitMap memo then moves
                // it to the kidnap toil with a KUKKOLO_Kidnap duty.
                Find.TickManager.DoTicks(10);
                Assert.NotNull(raiders[0].mindState.duty);
                lord.ReceiveMemo("transitionToExitMap");
                Assert.Equal("KUKKOLO_LordToil_Kidnap", lord.CurLordToil.GetType().Name);
                Assert.Equal("KUKKOLO_Kidnap", raiders[0].mindState.duty?.def.defName);
            }
            finally
            {
                // Destroys the corpses of the fallen, then clears every pawn new since before and
                // all enemy lords, then the captive.
                foreach (Thing c in host.Map.listerThings.AllThings.OfType<Corpse>().Where(c => fallen.Contains(c.InnerPawn)).ToList()) c.Destroy();
                CleanUp(host.Map.mapPawns.AllPawns.Where(x => !before.Contains(x)).ToArray());
                foreach (Verse.AI.Group.Lord l in host.Map.lordManager.lords.Where(l => l.faction == Enemy()).ToList()) host.Map.lordManager.RemoveLord(l);
                CleanUp(p);
            }
        }

        [Fact]
        public void J22_RaiderShoulderCarriesCaptiveOffTheMap()
        {
            Pawn p = Capture();
            Pawn raider = Spawn(Enemy());
            try
            {
                // The second target is the west-edge cell on the centre's row; within five ticks
                // the raider has left the map carrying the captive and the recapture message is
                // shown.
                raider.jobs.StartJob(JobMaker.MakeJob(DefDatabase<JobDef>.GetNamed("KUKKOLO_ShoulderCarry"), p, new IntVec3(0, 0, host.Map.Center.z)));
                Find.TickManager.DoTicks(5);
                Assert.False(raider.Spawned);
                Assert.Equal(p, raider.carryTracker.CarriedThing);
                Assert.True(Messages.Has("KUKKOLO_TargetRecaptured"));
            }
            finally { CleanUp(p, raider); Find.WorldPawns.RemovePawn(raider); }
        }

        [Fact]
        public void J22_RaiderDeconstructsBuildingInTheWay()
        {
            Pawn raider = Spawn(Enemy());
            // An in-memory wall def with only 10 work to build, so deconstruction can finish
            // within 30 ticks.
            ThingDef wallDef = new ThingDef { defName = "Part009_Wall", label = "wall", thingClass = typeof(Building), category = ThingCategory.Building, statBases = new List<StatModifier> { new StatModifier { stat = StatDefOf.WorkToBuild, value = 10f } } };
            Thing wall = GenSpawn.Spawn(ThingMaker.MakeThing(wallDef), raider.Position + new IntVec3(1, 0, 0), host.Map);
            try
            {
                float before = raider.records.GetValue(RecordDefOf.ThingsDeconstructed);
                raider.jobs.StartJob(JobMaker.MakeJob(DefDatabase<JobDef>.GetNamed("KUKKOLO_Deconstruct"), wall));
                Find.TickManager.DoTicks(30);
                Assert.True(wall.Destroyed);
                // Deconstruction by the raider also adds exactly one to its ThingsDeconstructed
                // record.
                Assert.Equal(before + 1, raider.records.GetValue(RecordDefOf.ThingsDeconstructed));
            }
            finally { if (!wall.Destroyed) wall.Destroy(); CleanUp(raider); }
        }

        [Fact]
        public void J22_RaiderUnleashesCaptiveHeldInAContainer()
        {
            Pawn p = Capture();
            Pawn raider = Spawn(Enemy());
            ThingDef holderDef = new ThingDef { defName = "Part009_Cocoon", label = "cocoon", thingClass = typeof(ThingWithComps) };
            holderDef.comps.Add(new CompProperties(typeof(CompTransporter)));
            Thing holder = GenSpawn.Spawn(ThingMaker.MakeThing(holderDef), raider.Position + new IntVec3(1, 0, 0), host.Map);
            // The recapture lord job names the captive as its rescue target; the captive is
            // despawned and put into the cocoon's container before the lord is made.
            solleTec.KUKKOLO_LordJob_OperationRecapture lordJob = new solleTec.KUKKOLO_LordJob_OperationRecapture(Enemy(), rescueTarget: p);
            try
            {
                p.DeSpawn();
                holder.TryGetComp<CompTransporter>().innerContainer.TryAdd(p);
                Verse.AI.Group.LordMaker.MakeNewLord(Enemy(), lordJob, host.Map, new[] { raider });
                raider.jobs.StartJob(JobMaker.MakeJob(DefDatabase<JobDef>.GetNamed("KUKKOLO_Unleash"), holder));
                // The captive is still held at 400 ticks and free by 510: it is spawned, the
                // cocoon is destroyed and the lord job's unleasherdTick is set.
                Find.TickManager.DoTicks(400);
                Assert.False(p.Spawned);
                Find.TickManager.DoTicks(110);
                Assert.True(p.Spawned);
                Assert.True(holder.Destroyed);
                Assert.True(lordJob.unleasherdTick > 0);
            }
            finally { if (!holder.Destroyed) holder.Destroy(); foreach (Verse.AI.Group.Lord l in host.Map.lordManager.lords.Where(l => l.LordJob == lordJob).ToList()) host.Map.lordManager.RemoveLord(l); CleanUp(p, raider); }
        }

        [Fact]
        public void J22_RaiderEscapesWithRescuedCaptive()
        {
            Pawn p = Capture();
            Pawn raider = Spawn(Enemy());
            try
            {
                // Targets the captive and the west-edge cell on the centre's row, with count set
                // to 1; within five ticks the raider leaves the map carrying the captive.
                Job job = JobMaker.MakeJob(DefDatabase<JobDef>.GetNamed("KUKKOLO_EscapeAndRescue"), p, new IntVec3(0, 0, host.Map.Center.z));
                job.count = 1;
                raider.jobs.StartJob(job);
                Find.TickManager.DoTicks(5);
                Assert.False(raider.Spawned);
                Assert.Equal(p, raider.carryTracker.CarriedThing);
            }
            finally { CleanUp(p, raider); Find.WorldPawns.RemovePawn(raider); }
        }

        [Fact]
        public void J24_NullifyingTraitIsNullSafe()
        {
            Pawn p = Spawn(Enemy());
            try
            {
                ThoughtDef def = MoodThought("Part009_Nullify", -5f);
                // With nullifyingTraits left null the call returns null instead of failing; once
                // Kind is both gained and listed, that trait is returned.
                Assert.Null(ThoughtUtility.NullifyingTrait(def, p));
                TraitDef kind = DefDatabase<TraitDef>.GetNamed("Kind");
                p.story.traits.GainTrait(new Trait(kind));
                def.nullifyingTraits = new List<TraitDef> { kind };
                Assert.Equal(kind, ThoughtUtility.NullifyingTrait(def, p).def);
            }
            finally { CleanUp(p); }
        }

        [Fact]
        public void J23_ShooterHoldsFireWhileExplosiveShellIsNearTarget()
        {
            // UseVerbOnThing must run the mod's KUKKOLO_JobDriver_CastVerbOnce, or the rest of
            // this test checks nothing of it.
            Assert.Equal("KUKKOLO_JobDriver_CastVerbOnce", JobDefOf.UseVerbOnThing.driverClass.Name);
            Pawn target = Spawn(Enemy());
            Pawn shooter = host.Colonist("Alice");
            ThingDef shellDef = new ThingDef { defName = "Part009_Shell", thingClass = typeof(Projectile_Explosive), category = ThingCategory.Projectile, projectile = new ProjectileProperties { explosionRadius = 3f } };
            Thing shell = null;
            try
            {
                Verb_LaunchProjectile verb = new Verb_LaunchProjectile { caster = shooter, verbProps = new VerbProperties { defaultProjectile = shellDef } };
                // An explosive shell with blast radius 3 lies one cell east of the target, inside
                // that radius.
                shell = GenSpawn.Spawn(ThingMaker.MakeThing(shellDef), target.Position + new IntVec3(1, 0, 0), host.Map);
                Job held = JobMaker.MakeJob(JobDefOf.UseVerbOnThing, target);
                held.verbToUse = verb;
                shooter.jobs.StartJob(held);
                // After 101 ticks of holding fire the verb has no target and the shooter's job has
                // ended.
                Find.TickManager.DoTicks(101);
                Assert.False(verb.currentTarget.IsValid);
                Assert.Null(shooter.jobs.curJob);

                shell.Destroy();
                Job free = JobMaker.MakeJob(JobDefOf.UseVerbOnThing, target);
                free.verbToUse = verb;
                shooter.jobs.StartJob(free);
                // With the shell gone, starting the same kind of job aims the verb at the target
                // at once, without any ticks.
                Assert.Equal(target, verb.currentTarget.Thing);
            }
            finally { shooter.jobs.EndCurrentJob(JobCondition.InterruptForced); if (shell != null && !shell.Destroyed) shell.Destroy(); CleanUp(target); }
        }
    }
}
