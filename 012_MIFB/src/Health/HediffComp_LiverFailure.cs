/*
 * Runs liver failure as a hediff whose severity follows the pawn's liver function and metabolism
 * capacity, and drives related conditions from it. Every tickInterval ticks the tick does several
 * things in order. It recomputes severity, adds tickInterval to a saved time-in-failure counter,
 * raises coagulopathy, acidosis and hepatic encephalopathy, and then may roll a cardiac arrest on
 * the heart. The hediff removes itself once the liver recovers with metabolism intact. While
 * metabolism has active support it freezes and only stabilizes supported systems.
 */
using Verse;
using MIFB.Utilities;

namespace MIFB.Health
{
    public sealed class HediffComp_LiverFailure : HediffComp
    {
        /// <summary>
        /// Time spent in failure, grown by tickInterval per evaluation rather than by one per tick.
        /// It is saved with the pawn and reset to 0 when the hediff is added.
        /// </summary>
        private int ticksInFailure;

        private HediffCompProperties_LiverFailure Props
        {
            get { return (HediffCompProperties_LiverFailure)props; }
        }

        public override void CompPostPostAdd(DamageInfo? dinfo)
        {
            base.CompPostPostAdd(dinfo);
            ticksInFailure = 0;
            // Severity is set from the current liver on add, so the first tickInterval ticks do
            // not run on the def's initial severity.
            UpdateSeverityFromCurrentLiverFunction();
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

            // Supported metabolism returns before the interval gate, so severity, the counter and
            // downstream hediffs all stay where they are while support lasts.
            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, "Metabolism"))
            {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            if (!pawn.IsHashIntervalTick(Props.tickInterval))
                return;

            OrganFunctionStatus liver = OrganStatusUtility.GetLiverStatus(pawn);
            float effectiveCapacity = LifeSupportBridgeUtility.GetEffectiveCapacityLevel(
                pawn,
                "Metabolism",
                1f);
            // Effective capacity at or below 0.001 counts as fully lost.
            bool capacityLost = effectiveCapacity <= 0.001f;

            // Recovery needs both conditions: a liver at or above the recovery threshold and
            // metabolism not lost. Either one failing keeps the hediff.
            if (liver.FunctionFraction >= OrganStatusUtility.LiverFailureRecoveryThreshold && !capacityLost)
            {
                pawn.health.RemoveHediff(parent);
                return;
            }

            float liverFailureSeverity = OrganStatusUtility.LiverFailureSeverityFromLiverFunction(
                liver.FunctionFraction);
            // Capacity adds a severity term only when it is lost, so a working metabolism never
            // lifts severity above what the liver alone gives.
            float capacityFailureSeverity = capacityLost
                ? OrganStatusUtility.FailureSeverityFromCapacityLevel(effectiveCapacity)
                : 0f;
            parent.Severity = OrganStatusUtility.Max(liverFailureSeverity, capacityFailureSeverity);
            // With the default 250 the counter grows by 250 per evaluation and reaches the
            // 24000-tick minimum after 96 evaluations.
            ticksInFailure += Props.tickInterval;

            // Downstream hediffs are raised before the terminal roll, so the roll reads the
            // acidosis and encephalopathy already pushed up this evaluation.
            DriveDownstreamConditions(pawn);
            TryTriggerTerminalCardiacArrest(pawn, liver);
        }

        public override void CompExposeData()
        {
            base.CompExposeData();
            // Saved under its own key so the counter survives reloading; a save without it starts
            // from 0.
            Scribe_Values.Look(ref ticksInFailure, "ticksInLiverFailure", 0);
        }

        private void UpdateSeverityFromCurrentLiverFunction()
        {
            Pawn pawn = parent.pawn;
            if (pawn == null)
            {
                // Without a pawn there is nothing to measure, so a middle severity of 0.5 is used.
                parent.Severity = 0.5f;
                return;
            }

            OrganFunctionStatus liver = OrganStatusUtility.GetLiverStatus(pawn);
            float liverFailureSeverity = OrganStatusUtility.LiverFailureSeverityFromLiverFunction(
                liver.FunctionFraction);
            // Unlike the tick, this reads the raw metabolism capacity rather than the supported
            // effective level, and always includes the capacity term.
            float capacityFailureSeverity = OrganStatusUtility.FailureSeverityFromCapacityLevel(
                OrganStatusUtility.GetCapacityLevel(pawn, "Metabolism", 1f));
            parent.Severity = OrganStatusUtility.Max(liverFailureSeverity, capacityFailureSeverity);
        }

        private void DriveDownstreamConditions(Pawn pawn)
        {
            // Coagulopathy and acidosis are only raised to a floor through EnsureAtLeast. The
            // fraction is taken between their start severity and 1 and then scaled by the terminal
            // target, and the guards skip the call whenever the fraction is not positive.
            float coagSeverity = HediffSeverityUtility.InverseLerpClamped(
                Props.coagulopathyStartSeverity,
                1f,
                parent.Severity);

            if (coagSeverity > 0f)
            {
                HediffSeverityUtility.EnsureAtLeast(
                    pawn,
                    "Coagulopathy",
                    coagSeverity * Props.coagulopathyTargetAtTerminal);
            }

            float acidosisSeverity = HediffSeverityUtility.InverseLerpClamped(
                Props.acidosisStartSeverity,
                1f,
                parent.Severity);

            if (acidosisSeverity > 0f)
            {
                HediffSeverityUtility.EnsureAtLeast(
                    pawn,
                    "Acidosis",
                    acidosisSeverity * Props.acidosisTargetAtTerminal);
            }

            // Encephalopathy is moved gradually instead. Its target is the failure severity times
            // the factor, and its daily rate grows with severity. For example, severity 0.8 gives
            // a target of 0.8 at 0.75 × 0.8 = 0.6 per day, applied over the tickInterval ticks of
            // one evaluation.
            if (parent.Severity >= Props.encephalopathyStartSeverity)
            {
                float desiredFloor = parent.Severity * Props.encephalopathyTargetFactor;
                HediffSeverityUtility.DriveToward(
                    pawn,
                    "MIFB_HepaticEncephalopathy",
                    desiredFloor,
                    Props.encephalopathySeverityPerDay * parent.Severity,
                    Props.tickInterval,
                    0.001f);
            }

        }

        private void TryTriggerTerminalCardiacArrest(Pawn pawn, OrganFunctionStatus liver)
        {
            if (pawn.Destroyed || pawn.MapHeld == null || pawn.mindState == null)
                return;

            // This runs only inside the tickInterval gate, so a roll happens only on ticks that
            // pass both interval checks.
            if (!pawn.IsHashIntervalTick(Props.terminalCheckInterval))
                return;

            HediffDef cardiacArrestDef = DefDatabase<HediffDef>.GetNamedSilentFail("CardiacArrest");
            // Without the CardiacArrest def nothing happens, and no second arrest is stacked on an
            // existing one.
            if (cardiacArrestDef == null || pawn.health.hediffSet.HasHediff(cardiacArrestDef))
                return;

            HeartStatus heart = OrganStatusUtility.GetHeartStatus(pawn);
            // An arrest needs a present heart part to attach to.
            if (heart.MissingOrDestroyed || heart.Part == null)
                return;

            float acidosis = HediffSeverityUtility.GetTotalSeverity(pawn, "Acidosis");
            float encephalopathy = HediffSeverityUtility.GetTotalSeverity(pawn, "MIFB_HepaticEncephalopathy");
            // Any one condition makes the state terminal. High failure severity alone counts only
            // after the minimum time in failure.
            bool terminalState = acidosis >= Props.acidosisTerminalThreshold
                || encephalopathy >= Props.encephalopathyTerminalThreshold
                || (parent.Severity >= Props.liverFailureTerminalThreshold
                    && ticksInFailure >= Props.minTicksBeforeTerminalCardiacArrest);

            if (!terminalState)
                return;

            // Bonuses add to the base. For example, acidosis and encephalopathy past their
            // thresholds with the liver still partly working give 0.03 + 0.05 + 0.04 = 0.12 per
            // check, while a state that is terminal by severity and time alone rolls just 0.03.
            float chance = Props.baseCardiacArrestChance;
            if (acidosis >= Props.acidosisTerminalThreshold)
                chance += Props.acidosisTerminalChanceBonus;
            if (encephalopathy >= Props.encephalopathyTerminalThreshold)
                chance += Props.encephalopathyTerminalChanceBonus;
            if (liver.FunctionFraction <= 0.001f)
                chance += Props.zeroLiverFunctionChanceBonus;

            if (!Rand.Chance(chance))
                return;

            Hediff arrest = HediffMaker.MakeHediff(cardiacArrestDef, pawn, heart.Part);
            // The arrest starts at the low severity of 0.01 on the heart part.
            arrest.Severity = 0.01f;
            pawn.health.AddHediff(arrest, heart.Part, null);
        }
    }
}
