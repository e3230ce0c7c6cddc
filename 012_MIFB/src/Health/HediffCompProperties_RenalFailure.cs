/*
 * XML-set options for the renal failure comp: evaluation intervals, when uremia and acidosis start
 * being pushed up and how hard, and the thresholds and chances for a terminal cardiac arrest.
 */
using Verse;

namespace MIFB.Health
{
    public sealed class HediffCompProperties_RenalFailure : HediffCompProperties
    {
        public int tickInterval = 250;
        public int terminalCheckInterval = 2500;

        public float uremiaStartSeverity = 0.35f;
        public float uremiaTargetFactor = 1f;
        public float uremiaSeverityPerDay = 0.85f;

        public float acidosisStartSeverity = 0.55f;
        public float acidosisTargetAtTerminal = 0.45f;

        public float acidosisTerminalThreshold = 0.80f;
        public float uremiaTerminalThreshold = 0.80f;
        public float renalFailureTerminalThreshold = 0.95f;
        /// <summary>
        /// Counted in evaluated ticks, so with tickInterval 250 the severity route to terminal
        /// opens after 72 evaluations.
        /// </summary>
        public int minTicksBeforeTerminalCardiacArrest = 18000;
        /// <summary>
        /// With every bonus active, one terminal check rolls 0.04 + 0.06 + 0.04 + 0.08 = 0.22.
        /// </summary>
        public float baseCardiacArrestChance = 0.04f;
        public float acidosisTerminalChanceBonus = 0.06f;
        public float uremiaTerminalChanceBonus = 0.04f;
        public float zeroKidneyFunctionChanceBonus = 0.08f;

        public HediffCompProperties_RenalFailure()
        {
            compClass = typeof(HediffComp_RenalFailure);
        }
    }
}
