/*
 * Runs respiratory failure as a hediff whose severity follows lung function and breathing
 * capacity. Every tickInterval ticks the tick recomputes severity, adds tickInterval to a saved
 * time-in-failure counter, raises an acidosis floor, and then may roll a cardiac arrest on the
 * heart. The hediff removes itself once the lungs recover with breathing intact. While breathing
 * has active support it only stabilizes supported systems.
 */
using System.Linq;
using Verse;
using RimWorld;
using MIFB.Utilities;

namespace MIFB.Health
{
    public sealed class HediffComp_RespiratoryFailure : HediffComp
    {
        /// <summary>
        /// Time spent in failure, grown by tickInterval per evaluation. It is saved with the pawn
        /// and reset to 0 on add.
        /// </summary>
        private int ticksInRespiratoryFailure;
        private HediffCompProperties_RespiratoryFailure Props
        {
            get { return (HediffCompProperties_RespiratoryFailure)props; }
        }

        public override void CompPostPostAdd(DamageInfo? dinfo)
        {
            base.CompPostPostAdd(dinfo);
            ticksInRespiratoryFailure = 0;
            // Severity is set from the current lungs on add, instead of waiting for the first
            // evaluation.
            UpdateSeverityFromCurrentLungFunction();
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            Pawn pawn = parent.pawn;
            if (pawn == null || pawn.Dead)
                return;

            if (pawn.Destroyed || pawn.MapHeld == null || pawn.mindState == null || pawn.IsShambler)
            {
                pawn.health.RemoveHediff(parent);
                return;
            }

            // Supported breathing returns before the interval gate, so the counter and the
            // acidosis floor stay frozen while support lasts.
            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, PawnCapacityDefOf.Breathing))
            {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            if (!pawn.IsHashIntervalTick(Props.tickInterval))
                return;

            LungStatus lung = OrganStatusUtility.GetLungStatus(pawn);
            float effectiveCapacity = LifeSupportBridgeUtility.GetEffectiveCapacityLevel(
                pawn,
                PawnCapacityDefOf.Breathing,
                1f);
            // Effective breathing at or below 0.001 counts as fully lost.
            bool capacityLost = effectiveCapacity <= 0.001f;

            // Recovery needs both good lungs and breathing not lost.
            if (lung.FunctionFraction >= OrganStatusUtility.RespiratoryFailureRecoveryThreshold && !capacityLost)
            {
                pawn.health.RemoveHediff(parent);
                return;
            }

            float lungFailureSeverity = OrganStatusUtility.RespiratoryFailureSeverityFromLungFunction(
                lung.FunctionFraction);
            // The capacity term applies only when breathing is lost, so working breathing never
            // raises severity above the lung term.
            float capacityFailureSeverity = capacityLost
                ? OrganStatusUtility.FailureSeverityFromCapacityLevel(effectiveCapacity)
                : 0f;
            parent.Severity = OrganStatusUtility.Max(lungFailureSeverity, capacityFailureSeverity);
            // With the default 60 the counter reaches the 3000-tick minimum after 50 evaluations.
            ticksInRespiratoryFailure += Props.tickInterval;

            // The acidosis floor is raised before the terminal roll, so the roll reads this
            // evaluation's acidosis.
            DriveAcidosisFloor(pawn);
            TryTriggerTerminalCardiacArrest(pawn, lung);
        }

        public override void CompExposeData()
        {
            base.CompExposeData();
            // Saved under its own key; a save without it starts from 0.
            Scribe_Values.Look(ref ticksInRespiratoryFailure, "ticksInRespiratoryFailure", 0);
        }

        private void UpdateSeverityFromCurrentLungFunction()
        {
            Pawn pawn = parent.pawn;
            if (pawn == null)
            {
                // With no pawn to measure, a middle severity of 0.5 is used.
                parent.Severity = 0.5f;
                return;
            }

            LungStatus lung = OrganStatusUtility.GetLungStatus(pawn);
            float lungFailureSeverity = OrganStatusUtility.RespiratoryFailureSeverityFromLungFunction(
                lung.FunctionFraction);
            // This reads raw breathing capacity rather than the supported effective level, and
            // always includes the capacity term.
            float capacityFailureSeverity = OrganStatusUtility.FailureSeverityFromCapacityLevel(
                OrganStatusUtility.GetCapacityLevel(pawn, PawnCapacityDefOf.Breathing, 1f));
            parent.Severity = OrganStatusUtility.Max(lungFailureSeverity, capacityFailureSeverity);
        }

        private void DriveAcidosisFloor(Pawn pawn)
        {
            // The acidosis fraction is taken between its start severity and 1 and scaled by the
            // terminal target. It only raises the floor, and is skipped when the fraction is not
            // positive.
            float acidosis = HediffSeverityUtility.InverseLerpClamped(
                Props.acidosisStartSeverity,
                1f,
                parent.Severity);
            if (acidosis <= 0f)
                return;

            HediffSeverityUtility.EnsureAtLeast(
                pawn,
                "Acidosis",
                acidosis * Props.acidosisTargetAtTerminal);
        }

        private void TryTriggerTerminalCardiacArrest(Pawn pawn, LungStatus lung)
        {
            if (pawn.Destroyed || pawn.MapHeld == null || pawn.mindState == null)
                return;

            // This runs only inside the tickInterval gate, so a roll needs a tick that passes both
            // interval checks.
            if (!pawn.IsHashIntervalTick(Props.terminalCheckInterval))
                return;

            HediffDef cardiacArrestDef = DefDatabase<HediffDef>.GetNamedSilentFail("CardiacArrest");
            if (cardiacArrestDef == null)
                return;

            // An existing arrest is never doubled.
            if (pawn.health.hediffSet.HasHediff(cardiacArrestDef))
                return;

            HeartStatus heart = OrganStatusUtility.GetHeartStatus(pawn);
            // An arrest needs a present heart part to attach to.
            if (heart.MissingOrDestroyed || heart.Part == null)
                return;

            // Both values are sums over every matching hediff on the pawn, so hypoxia on several
            // parts adds up.
            float acidosis = GetHediffSeverity(pawn, "Acidosis");
            float cerebralHypoxia = GetHediffSeverity(pawn, "BrainDamage_Hypoxia");
            // Unlike liver and renal failure, time alone makes the state terminal here: after 3000
            // ticks in failure, every check rolls whatever the severity.
            bool terminalState = acidosis >= Props.acidosisTerminalThreshold
                || cerebralHypoxia >= Props.cerebralHypoxiaTerminalThreshold
                || ticksInRespiratoryFailure >= Props.minTicksBeforeTerminalCardiacArrest;

            if (!terminalState)
                return;

            // Bonuses use the separate extreme thresholds, not the terminal ones. For example,
            // acidosis at 0.7 makes the state terminal but adds nothing, while acidosis 0.8 and
            // hypoxia 4 give 0.08 + 0.07 + 0.07 = 0.22.
            float chance = Props.baseCardiacArrestChance;
            if (acidosis >= Props.acidosisExtremeThreshold)
                chance += Props.acidosisExtremeChanceBonus;
            if (cerebralHypoxia >= Props.cerebralHypoxiaExtremeThreshold)
                chance += Props.cerebralHypoxiaExtremeChanceBonus;
            if (lung.FunctionFraction <= 0.001f)
                chance += Props.zeroLungFunctionChanceBonus;

            if (!Rand.Chance(chance))
                return;

            Hediff arrest = HediffMaker.MakeHediff(cardiacArrestDef, pawn, heart.Part);
            // The arrest starts at the low severity of 0.01 on the heart part.
            arrest.Severity = 0.01f;
            pawn.health.AddHediff(arrest, heart.Part, null);
        }

        /// <summary>
        /// Sums the severity of every hediff with the named def, and returns 0 when the def is not
        /// loaded or the pawn has none.
        /// </summary>
        private static float GetHediffSeverity(Pawn pawn, string defName)
        {
            HediffDef def = DefDatabase<HediffDef>.GetNamedSilentFail(defName);
            if (def == null)
                return 0f;

            return pawn.health.hediffSet.hediffs
                .Where(hediff => hediff.def == def)
                .Sum(hediff => hediff.Severity);
        }
    }
}
