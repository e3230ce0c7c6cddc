/*
 * Exercises a health mod that adds a failure condition in place of death when a pawn loses heart,
 * lung, liver or kidney function. Life support plus an external organ support condition can hold
 * those failures off. Each test spawns its own Patient and hurts organs, either by adding an
 * injury directly (Injure) or through the damage system (Cut). It then checks conditions at once
 * or after running ticks. Heal removes injuries from a part to test recovery, and the surgery
 * tests reach recipe workers through the patient's race.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part012_MIFBTests
    {
        private readonly HostFixture host;
        public Part012_MIFBTests(HostFixture host) { this.host = host; }

        /// <summary>
        /// H looks up a condition def by name. Has is true when the pawn carries any condition of
        /// that def, whatever its severity.
        /// </summary>
        private static HediffDef H(string name) => DefDatabase<HediffDef>.GetNamed(name);
        private static bool Has(Pawn p, string name) => p.health.hediffSet.HasHediff(H(name));
        /// <summary>The surgery as the game offers it: among the recipes of the patient's race.</summary>
        private static RecipeWorker Offered(Pawn p, string recipe) => p.def.AllRecipes.Single(r => r.defName == recipe).Worker;
        /// <summary>
        /// i picks among parts that share a def, such as the two lungs or kidneys. ElementAt throws
        /// if there are fewer than i + 1 such parts.
        /// </summary>
        private static BodyPartRecord Part(Pawn p, string def, int i = 0) => p.RaceProps.body.AllParts.Where(x => x.def.defName == def).ElementAt(i);

        /// <summary>A fresh colonist on the map for one test; destroyed with whatever was spawned beside it.</summary>
        private sealed class Patient : IDisposable
        {
            public readonly Pawn pawn;
            /// <summary>
            /// Holds the pawn and anything placed beside it, such as a bed, so Dispose destroys all
            /// of them at the end of the test.
            /// </summary>
            public readonly List<Thing> spawned = new List<Thing>();
            public Patient(Map map)
            {
                pawn = PawnMaker.Colonist("Patient");
                GenSpawn.Spawn(pawn, map.Center + new IntVec3(-10, 0, -10), map);
                spawned.Add(pawn);
            }
            public void Dispose() { foreach (Thing t in spawned) t.Destroy(); }
        }

        private static void Injure(Pawn p, BodyPartRecord part, float amount)
        {
            // Unlike Cut, this skips TakeDamage and places the injury on the part with an exact
            // severity.
            Hediff injury = HediffMaker.MakeHediff(H("Cut"), p, part);
            injury.Severity = amount;
            p.health.AddHediff(injury, part);
        }

        /// <summary>
        /// Goes through TakeDamage, so the damage path runs. J2 relies on this to show that an
        /// injury rechecks the heart and lungs.
        /// </summary>
        private static void Cut(Pawn p, BodyPartRecord part, float amount) =>
            p.TakeDamage(new DamageInfo(DefDatabase<DamageDef>.GetNamed("Cut"), amount, hitPart: part));

        private static void Heal(Pawn p, BodyPartRecord part)
        {
            // ToList copies the matches first because RemoveHediff changes the list being walked.
            // Only injuries are removed, never the failure conditions.
            foreach (Hediff h in p.health.hediffSet.hediffs.Where(h => h is Hediff_Injury && h.Part == part).ToList()) p.health.RemoveHediff(h);
        }

        private void PutOnLifeSupport(Patient pt, bool inBed)
        {
            pt.pawn.health.AddHediff(H("QE_LifeSupport"));
            // Life support is always added. The bed is spawned on the patient's cell only when
            // inBed is set, and it joins spawned so it is destroyed with the patient.
            if (inBed) pt.spawned.Add(GenSpawn.Spawn(ThingDefOf_Bed, pt.pawn.Position, host.Map));
        }
        private static ThingDef ThingDefOf_Bed => DefDatabase<ThingDef>.GetNamed("Bed");

        [Fact]
        public void J1_LosingBreathingAddsRespiratoryFailureInsteadOfDeath()
        {
            // Confirms the mod loaded its startup class and applied two patches before any
            // behaviour is tested.
            PartReport report = HostLoader.ReportFor("012");
            Assert.Contains("MIFBMod", report.startupClasses);
            Assert.Equal(2, report.patches);
            using Patient pt = new Patient(host.Map);
            // Both lungs are injured, yet the pawn survives, no required capacity reports death,
            // and respiratory failure sits at full severity 1.
            Injure(pt.pawn, Part(pt.pawn, "Lung", 0), 15f);
            Injure(pt.pawn, Part(pt.pawn, "Lung", 1), 15f);
            Assert.False(pt.pawn.Dead);
            Assert.Null(pt.pawn.health.ShouldBeDeadFromRequiredCapacity());
            Assert.Equal(1f, pt.pawn.health.hediffSet.GetFirstHediffOfDef(H("MIFB_RespiratoryFailure")).Severity);
        }

        [Fact]
        public void J1_CapacityDeathsAreRoutedToTheirBridge()
        {
            using Patient heart = new Patient(host.Map);
            // Uses three separate patients, one per organ, so each failure is checked alone. The
            // kidney patient also shows that renal failure does not bring liver failure with it.
            Injure(heart.pawn, Part(heart.pawn, "Heart"), 15f);
            Assert.False(heart.pawn.Dead);
            Assert.True(Has(heart.pawn, "MIFB_MissingHeartCardiacArrest"));

            using Patient liver = new Patient(host.Map);
            Injure(liver.pawn, Part(liver.pawn, "Liver"), 20f);
            Assert.False(liver.pawn.Dead);
            Assert.True(Has(liver.pawn, "MIFB_AcuteLiverFailure"));

            using Patient kidneys = new Patient(host.Map);
            Injure(kidneys.pawn, Part(kidneys.pawn, "Kidney", 0), 15f);
            Injure(kidneys.pawn, Part(kidneys.pawn, "Kidney", 1), 15f);
            Assert.False(kidneys.pawn.Dead);
            Assert.True(Has(kidneys.pawn, "MIFB_AcuteRenalFailure"));
            Assert.False(Has(kidneys.pawn, "MIFB_AcuteLiverFailure"));
        }

        [Fact]
        public void J1_DestroyedBrainLetsTheDeathProceed()
        {
            using Patient pt = new Patient(host.Map);
            // With the brain also injured, the heart loss is not bridged: the pawn dies and no
            // cardiac arrest condition is added.
            Injure(pt.pawn, Part(pt.pawn, "Brain"), 10f);
            Injure(pt.pawn, Part(pt.pawn, "Heart"), 15f);
            Assert.True(pt.pawn.Dead);
            Assert.False(Has(pt.pawn, "MIFB_MissingHeartCardiacArrest"));
        }

        [Fact]
        public void J1_ActiveSupportStabilisesInsteadOfBridging()
        {
            using Patient pt = new Patient(host.Map);
            // Life support in a bed plus external organ support lets the pawn lose both lungs
            // without respiratory failure appearing.
            PutOnLifeSupport(pt, inBed: true);
            pt.pawn.health.AddHediff(H("MIFB_ExternalOrganSupport"));
            Injure(pt.pawn, Part(pt.pawn, "Lung", 0), 15f);
            Injure(pt.pawn, Part(pt.pawn, "Lung", 1), 15f);
            Assert.False(pt.pawn.Dead);
            Assert.False(Has(pt.pawn, "MIFB_RespiratoryFailure"));
        }

        [Fact]
        public void J2_InjuryRechecksHeartAndLungs()
        {
            using Patient pt = new Patient(host.Map);
            // The heart alone, cut at 12, triggers traumatic cardiac arrest. Respiratory failure
            // comes only once both lungs are cut, at 15 and 12.
            Cut(pt.pawn, Part(pt.pawn, "Heart"), 12f);
            Assert.True(Has(pt.pawn, "MIFB_TraumaticHeartCardiacArrest"));
            Cut(pt.pawn, Part(pt.pawn, "Lung", 0), 15f);
            Assert.False(Has(pt.pawn, "MIFB_RespiratoryFailure"));
            Cut(pt.pawn, Part(pt.pawn, "Lung", 1), 12f);
            Assert.True(Has(pt.pawn, "MIFB_RespiratoryFailure"));
            Assert.False(pt.pawn.Dead);

            // After one lung and the heart are healed, a small torso cut runs the damage path
            // again, and that recheck clears both conditions.
            Heal(pt.pawn, Part(pt.pawn, "Lung", 0));
            Heal(pt.pawn, Part(pt.pawn, "Heart"));
            Cut(pt.pawn, Part(pt.pawn, "Torso"), 1f);
            Assert.False(Has(pt.pawn, "MIFB_RespiratoryFailure"));
            Assert.False(Has(pt.pawn, "MIFB_TraumaticHeartCardiacArrest"));
        }

        [Fact]
        public void J3_HeartLockSwitchesToTraumaticWhenADamagedHeartReturns()
        {
            using Patient pt = new Patient(host.Map);
            BodyPartRecord heart = Part(pt.pawn, "Heart");
            Injure(pt.pawn, heart, 15f);
            Hediff missing = pt.pawn.health.hediffSet.GetFirstHediffOfDef(H("MIFB_MissingHeartCardiacArrest"));
            Assert.Equal(1f, missing.Severity);

            // Lowering the heart injury to 10 leaves the heart damaged but present. After 60 ticks
            // the missing-heart variant is swapped for the traumatic one at severity 1.
            pt.pawn.health.hediffSet.hediffs.First(h => h is Hediff_Injury && h.Part == heart).Severity = 10f;
            Find.TickManager.DoTicks(60);
            Assert.False(Has(pt.pawn, "MIFB_MissingHeartCardiacArrest"));
            Assert.Equal(1f, pt.pawn.health.hediffSet.GetFirstHediffOfDef(H("MIFB_TraumaticHeartCardiacArrest")).Severity);

            // Once the heart's injuries are gone, the next 60 ticks remove the traumatic arrest as
            // well.
            Heal(pt.pawn, heart);
            Find.TickManager.DoTicks(60);
            Assert.False(Has(pt.pawn, "MIFB_TraumaticHeartCardiacArrest"));
        }

        [Fact]
        public void J4_RespiratoryFailureDrivesAcidosisAndClearsOnRecovery()
        {
            using Patient pt = new Patient(host.Map);
            Cut(pt.pawn, Part(pt.pawn, "Lung", 0), 15f);
            Cut(pt.pawn, Part(pt.pawn, "Lung", 1), 12f);
            // The respiratory failure from the two cuts is given 60 ticks to raise acidosis.
            Find.TickManager.DoTicks(60);
            Assert.True(Has(pt.pawn, "Acidosis"));

            // Healing one lung is enough for the failure to clear within 60 ticks.
            Heal(pt.pawn, Part(pt.pawn, "Lung", 0));
            Find.TickManager.DoTicks(60);
            Assert.False(Has(pt.pawn, "MIFB_RespiratoryFailure"));
        }

        [Fact]
        public void J5_RenalFailureDrivesUremia()
        {
            using Patient pt = new Patient(host.Map);
            Cut(pt.pawn, Part(pt.pawn, "Kidney", 0), 15f);
            Cut(pt.pawn, Part(pt.pawn, "Kidney", 1), 12f);
            Assert.True(Has(pt.pawn, "MIFB_AcuteRenalFailure"));
            // 250 ticks of renal failure bring on both uremia and acidosis.
            Find.TickManager.DoTicks(250);
            Assert.True(Has(pt.pawn, "MIFB_Uremia"));
            Assert.True(Has(pt.pawn, "Acidosis"));
        }

        [Fact]
        public void J6_LiverFailureDrivesCoagulopathyAcidosisAndEncephalopathy()
        {
            using Patient pt = new Patient(host.Map);
            Cut(pt.pawn, Part(pt.pawn, "Liver"), 18f);
            Assert.True(Has(pt.pawn, "MIFB_AcuteLiverFailure"));
            // 250 ticks of liver failure bring on all three follow-on conditions.
            Find.TickManager.DoTicks(250);
            Assert.True(Has(pt.pawn, "Coagulopathy"));
            Assert.True(Has(pt.pawn, "Acidosis"));
            Assert.True(Has(pt.pawn, "MIFB_HepaticEncephalopathy"));
        }

        [Fact]
        public void J4_J5_J6_FailuresSaveTheirTimeInFailure()
        {
            using Patient pt = new Patient(host.Map);
            Cut(pt.pawn, Part(pt.pawn, "Lung", 0), 15f);
            Cut(pt.pawn, Part(pt.pawn, "Lung", 1), 12f);
            Cut(pt.pawn, Part(pt.pawn, "Kidney", 0), 15f);
            Cut(pt.pawn, Part(pt.pawn, "Kidney", 1), 12f);
            Cut(pt.pawn, Part(pt.pawn, "Liver"), 18f);
            // All three failures begin with the cuts, before any tick runs, so after 3000 ticks
            // each saved counter must read exactly 3000.
            const int ticks = 3000;
            Find.TickManager.DoTicks(ticks);
            string file = System.IO.Path.GetTempFileName();
            // Each condition is written under its own node named after its def, which the XPath
            // queries below rely on. The temp file is deleted once it has been loaded.
            Scribe.saver.InitSaving(file, "hediffs");
            foreach (string def in new[] { "MIFB_RespiratoryFailure", "MIFB_AcuteRenalFailure", "MIFB_AcuteLiverFailure" })
            {
                Scribe.EnterNode(def);
                pt.pawn.health.hediffSet.GetFirstHediffOfDef(H(def)).ExposeData();
                Scribe.ExitNode();
            }
            Scribe.saver.FinalizeSaving();
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(file);
            System.IO.File.Delete(file);
            Assert.Equal(ticks.ToString(), doc.SelectSingleNode("/hediffs/MIFB_RespiratoryFailure/ticksInRespiratoryFailure").InnerText);
            Assert.Equal(ticks.ToString(), doc.SelectSingleNode("/hediffs/MIFB_AcuteRenalFailure/ticksInRenalFailure").InnerText);
            Assert.Equal(ticks.ToString(), doc.SelectSingleNode("/hediffs/MIFB_AcuteLiverFailure/ticksInLiverFailure").InnerText);
        }

        [Fact]
        public void J7_SupportInBedOnLifeSupportClearsSupportedFailures()
        {
            using Patient pt = new Patient(host.Map);
            Cut(pt.pawn, Part(pt.pawn, "Lung", 0), 15f);
            Cut(pt.pawn, Part(pt.pawn, "Lung", 1), 12f);
            Cut(pt.pawn, Part(pt.pawn, "Kidney", 0), 15f);
            Cut(pt.pawn, Part(pt.pawn, "Kidney", 1), 12f);
            // With both lung and kidney failure present, support in a bed clears only the
            // respiratory failure within 120 ticks. Renal failure stays, and the support remains.
            PutOnLifeSupport(pt, inBed: true);
            pt.pawn.health.AddHediff(H("MIFB_ExternalOrganSupport"));
            Find.TickManager.DoTicks(120);
            Assert.False(Has(pt.pawn, "MIFB_RespiratoryFailure"));
            Assert.True(Has(pt.pawn, "MIFB_AcuteRenalFailure"));
            Assert.True(Has(pt.pawn, "MIFB_ExternalOrganSupport"));
        }

        [Fact]
        public void J7_SupportOutOfBedIsDislodged()
        {
            using Patient pt = new Patient(host.Map);
            // With life support but no bed, the support is removed within 120 ticks. A
            // dislodgement condition is added at the severity set in the support's comp
            // properties.
            PutOnLifeSupport(pt, inBed: false);
            pt.pawn.health.AddHediff(H("MIFB_ExternalOrganSupport"));
            Find.TickManager.DoTicks(120);
            Assert.False(Has(pt.pawn, "MIFB_ExternalOrganSupport"));
            float trauma = H("MIFB_ExternalOrganSupport").CompProps<MIFB.Health.HediffCompProperties_ExternalOrganSupport>().dislodgementTraumaSeverity;
            Assert.Equal(trauma, pt.pawn.health.hediffSet.GetFirstHediffOfDef(H("MIFB_SupportLineDislodgement")).Severity);
        }

        [Fact]
        public void J8_FittingSurgeryInstallsSupportOnLifeSupportOnly()
        {
            using Patient pt = new Patient(host.Map);
            // The surgery is not offered before life support and is offered once it is on. It
            // applies to the body's core part and is not offered again once support is installed.
            RecipeWorker install = Offered(pt.pawn, "MIFB_InstallExternalOrganSupport");
            Assert.False(install.AvailableOnNow(pt.pawn));
            PutOnLifeSupport(pt, inBed: true);
            Assert.True(install.AvailableOnNow(pt.pawn));
            BodyPartRecord core = install.GetPartsToApplyOn(pt.pawn, install.recipe).Single();
            Assert.Same(pt.pawn.RaceProps.body.corePart, core);
            install.ApplyOnPawn(pt.pawn, core, host.Colonist("Alice"), new List<Thing>(), null);
            Assert.True(Has(pt.pawn, "MIFB_ExternalOrganSupport"));
            Assert.False(install.AvailableOnNow(pt.pawn));
        }

        [Fact]
        public void J8_FailedFittingCausesTraumaAndNoSupport()
        {
            using Patient pt = new Patient(host.Map);
            RecipeWorker install = Offered(pt.pawn, "MIFB_InstallExternalOrganSupport");
            PutOnLifeSupport(pt, inBed: true);
            // A zero success chance forces the fitting to fail. The chance is set to 1 in finally
            // because the recipe def is shared with later tests.
            install.recipe.surgerySuccessChance = 0f;
            try { install.ApplyOnPawn(pt.pawn, pt.pawn.RaceProps.body.corePart, host.Colonist("Alice"), new List<Thing>(), null); }
            finally { install.recipe.surgerySuccessChance = 1f; }
            Assert.False(Has(pt.pawn, "MIFB_ExternalOrganSupport"));
            // A failed fitting leaves a 0.12 severity dislodgement and no support.
            Assert.Equal(0.12f, pt.pawn.health.hediffSet.GetFirstHediffOfDef(H("MIFB_SupportLineDislodgement")).Severity);
        }

        [Fact]
        public void J9_RemovalSurgeryTakesSupportOffEvenWhenBotched()
        {
            using Patient pt = new Patient(host.Map);
            RecipeWorker remove = Offered(pt.pawn, "MIFB_RemoveExternalOrganSupport");
            PutOnLifeSupport(pt, inBed: true);
            // Removal is offered only while the support is present, and a successful removal
            // leaves no dislodgement.
            Assert.False(remove.AvailableOnNow(pt.pawn));
            pt.pawn.health.AddHediff(H("MIFB_ExternalOrganSupport"));
            Assert.True(remove.AvailableOnNow(pt.pawn));
            remove.ApplyOnPawn(pt.pawn, pt.pawn.RaceProps.body.corePart, host.Colonist("Alice"), new List<Thing>(), null);
            Assert.False(Has(pt.pawn, "MIFB_ExternalOrganSupport"));
            Assert.False(Has(pt.pawn, "MIFB_SupportLineDislodgement"));

            pt.pawn.health.AddHediff(H("MIFB_ExternalOrganSupport"));
            // A botched removal still takes the support off but leaves a 0.2 severity
            // dislodgement.
            remove.recipe.surgerySuccessChance = 0f;
            try { remove.ApplyOnPawn(pt.pawn, pt.pawn.RaceProps.body.corePart, host.Colonist("Alice"), new List<Thing>(), null); }
            finally { remove.recipe.surgerySuccessChance = 1f; }
            Assert.False(Has(pt.pawn, "MIFB_ExternalOrganSupport"));
            Assert.Equal(0.2f, pt.pawn.health.hediffSet.GetFirstHediffOfDef(H("MIFB_SupportLineDislodgement")).Severity);
        }
    }
}
