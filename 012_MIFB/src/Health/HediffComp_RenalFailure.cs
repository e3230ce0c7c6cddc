/*
 * Runs renal failure as a hediff whose severity follows kidney function and blood filtration
 * capacity. Every tickInterval ticks the tick recomputes severity, adds tickInterval to a saved
 * time-in-failure counter, drives uremia and raises acidosis, and then may roll a cardiac arrest
 * on the heart. The hediff removes itself when the kidneys recover, unless filtration is lost
 * while the liver is still fine. While filtration has active support it only stabilizes supported
 * systems.
 */
using Verse;
using MIFB.Utilities;

namespace MIFB.Health
{
    public sealed class HediffComp_RenalFailure : HediffComp
    {
        /// <summary>
        /// Time spent in failure, grown by tickInterval per evaluation. It is saved with the pawn
        /// and reset to 0 on add.
        /// </summary>
        private int ticksInFailure;

        private HediffCompProperties_RenalFailure Props
        {
            get { return (HediffCompProperties_RenalFailure)props; }
        }

        public override void CompPostPostAdd(DamageInfo? dinfo)
        {
            base.CompPostPostAdd(dinfo);
            ticksInFailure = 0;
            // Severity is set from the current kidneys on add, so the hediff does not run on the
            // def's initial severity until the first evaluation.
            UpdateSeverityFromCurrentKidneyFunction();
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

            // Supported filtration returns before the interval gate, so nothing advances while
            // support lasts.
            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, "BloodFiltration"))
            {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            if (!pawn.IsHashIntervalTick(Props.tickInterval))
                return;

            OrganFunctionStatus kidney = OrganStatusUtility.GetKidneyStatus(pawn);
            float effectiveCapacity = LifeSupportBridgeUtility.GetEffectiveCapacityLevel(
                pawn,
                "BloodFiltration",
                1f);
            // Effective filtration at or below 0.001 counts as fully lost.
            bool capacityLost = effectiveCapacity <= 0.001f;
            // The liver counts as lost when its function is critically low or a liver failure
            // bridge hediff is already present.
            bool liverLost = OrganStatusUtility.LiverFunctionCriticallyLow(pawn)
                || BridgeHediffUtility.HasLiverFailureBridge(pawn);

            // Kidneys at or above the recovery threshold end the hediff when filtration still
            // works. They also end it when filtration is lost but the liver counts as lost.
            // Filtration loss keeps the hediff only while the liver is still fine.
            if (kidney.FunctionFraction >= OrganStatusUtility.RenalFailureRecoveryThreshold && (liverLost || !capacityLost))
            {
                pawn.health.RemoveHediff(parent);
                return;
            }

            float kidneyFailureSeverity = OrganStatusUtility.RenalFailureSeverityFromKidneyFunction(
                kidney.FunctionFraction);
            // The capacity term applies only when filtration is lost, so working filtration never
            // raises severity above the kidney term.
            float capacityFailureSeverity = capacityLost
                ? OrganStatusUtility.FailureSeverityFromCapacityLevel(effectiveCapacity)
                : 0f;
            parent.Severity = OrganStatusUtility.Max(kidneyFailureSeverity, capacityFailureSeverity);
            // With the default 250 the counter reaches the 18000-tick minimum after 72
            // evaluations.
            ticksInFailure += Props.tickInterval;

            // Uremia and acidosis are pushed before the terminal roll, so the roll sees this
            // evaluation's values.
            DriveDownstreamConditions(pawn);
            TryTriggerTerminalCardiacArrest(pawn, kidney);
        }

        public override void CompExposeData()
        {
            base.CompExposeData();
            // Saved under its own key; a save without it starts from 0.
            Scribe_Values.Look(ref ticksInFailure, "ticksInRenalFailure", 0);
        }

        private void UpdateSeverityFromCurrentKidneyFunction()
        {
            Pawn pawn = parent.pawn;
            if (pawn == null)
            {
                // With no pawn to measure, a middle severity of 0.5 is used.
                parent.Severity = 0.5f;
                return;
            }

            OrganFunctionStatus kidney = OrganStatusUtility.GetKidneyStatus(pawn);
            float kidneyFailureSeverity = OrganStatusUtility.RenalFailureSeverityFromKidneyFunction(
                kidney.FunctionFraction);
            // This reads raw filtration capacity rather than the supported effective level, and
            // always includes the capacity term.
            float capacityFailureSeverity = OrganStatusUtility.FailureSeverityFromCapacityLevel(
                OrganStatusUtility.GetCapacityLevel(pawn, "BloodFiltration", 1f));
            parent.Severity = OrganStatusUtility.Max(kidneyFailureSeverity, capacityFailureSeverity);
        }

        private void DriveDownstreamConditions(Pawn pawn)
        {
            // Uremia moves gradually toward severity times the factor, at a daily rate that grows
            // with severity. For example, severity 0.6 targets 0.6 at 0.85 × 0.6 = 0.51 per day
            // over the evaluation's tickInterval ticks.
            if (parent.Severity >= Props.uremiaStartSeverity)
            {
                float desiredFloor = parent.Severity * Props.uremiaTargetFactor;

                HediffSeverityUtility.DriveToward(
                    pawn,
                    "MIFB_Uremia",
                    desiredFloor,
                    Props.uremiaSeverityPerDay * parent.Severity,
                    Props.tickInterval,
                    0.001f);
            }

            // Acidosis is only raised to a floor, never lowered. The fraction is taken between its
            // start severity and 1 and scaled by 0.45 at terminal, and the call is skipped when
            // the fraction is not positive.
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
        }

        private void TryTriggerTerminalCardiacArrest(Pawn pawn, OrganFunctionStatus kidney)
        {
            if (pawn.Destroyed || pawn.MapHeld == null || pawn.mindState == null)
                return;

            // This runs only inside the tickInterval gate, so a roll needs a tick that passes both
            // interval checks.
            if (!pawn.IsHashIntervalTick(Props.terminalCheckInterval))
                return;

            HediffDef cardiacArrestDef = DefDatabase<HediffDef>.GetNamedSilentFail("CardiacArrest");
            // Without the CardiacArrest def nothing happens, and an existing arrest is never
            // doubled.
            if (cardiacArrestDef == null || pawn.health.hediffSet.HasHediff(cardiacArrestDef))
                return;

            HeartStatus heart = OrganStatusUtility.GetHeartStatus(pawn);
            // An arrest needs a present heart part to attach to.
            if (heart.MissingOrDestroyed || heart.Part == null)
                return;

            float acidosis = HediffSeverityUtility.GetTotalSeverity(pawn, "Acidosis");
            float uremia = HediffSeverityUtility.GetTotalSeverity(pawn, "MIFB_Uremia");
            // Any one condition makes the state terminal. High failure severity counts only after
            // the minimum time in failure.
            bool terminalState = acidosis >= Props.acidosisTerminalThreshold
                || uremia >= Props.uremiaTerminalThreshold
                || (parent.Severity >= Props.renalFailureTerminalThreshold
                    && ticksInFailure >= Props.minTicksBeforeTerminalCardiacArrest);

            if (!terminalState)
                return;

            // Bonuses add to the base. For example, uremia past its threshold with no kidney
            // function left gives 0.04 + 0.04 + 0.08 = 0.16 per check.
            float chance = Props.baseCardiacArrestChance;
            if (acidosis >= Props.acidosisTerminalThreshold)
                chance += Props.acidosisTerminalChanceBonus;
            if (uremia >= Props.uremiaTerminalThreshold)
                chance += Props.uremiaTerminalChanceBonus;
            if (kidney.FunctionFraction <= 0.001f)
                chance += Props.zeroKidneyFunctionChanceBonus;

            if (!Rand.Chance(chance))
                return;

            Hediff arrest = HediffMaker.MakeHediff(cardiacArrestDef, pawn, heart.Part);
            // The arrest starts at the low severity of 0.01 on the heart part.
            arrest.Severity = 0.01f;
            pawn.health.AddHediff(arrest, heart.Part, null);
        }
    }
}
