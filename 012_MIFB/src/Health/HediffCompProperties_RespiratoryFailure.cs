/*
 * XML-set options for the respiratory failure comp: evaluation intervals, the acidosis floor it
 * drives, and thresholds and chances for a terminal cardiac arrest.
 */
using Verse;

namespace MIFB.Health
{
    public sealed class HediffCompProperties_RespiratoryFailure : HediffCompProperties
    {
        public int tickInterval = 60;
        public int terminalCheckInterval = 1000;

        public float acidosisTerminalThreshold = 0.6f;
        public float acidosisExtremeThreshold = 0.8f;
        /// <summary>
        /// The hypoxia thresholds are compared with the summed severity of every hypoxic brain
        /// damage hediff on the pawn, which is why they can exceed 1.
        /// </summary>
        public float cerebralHypoxiaTerminalThreshold = 2f;
        public float cerebralHypoxiaExtremeThreshold = 4f;
        public float acidosisStartSeverity = 0.55f;
        public float acidosisTargetAtTerminal = 0.35f;
        public int minTicksBeforeTerminalCardiacArrest = 3000;
        /// <summary>
        /// With every bonus active, one terminal check rolls 0.08 + 0.07 + 0.07 + 0.10 = 0.32.
        /// </summary>
        public float baseCardiacArrestChance = 0.08f;
        public float acidosisExtremeChanceBonus = 0.07f;
        public float cerebralHypoxiaExtremeChanceBonus = 0.07f;
        public float zeroLungFunctionChanceBonus = 0.10f;

        public HediffCompProperties_RespiratoryFailure()
        {
            compClass = typeof(HediffComp_RespiratoryFailure);
        }
    }
}
