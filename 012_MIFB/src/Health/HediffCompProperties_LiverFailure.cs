/*
 * XML-set options for the liver failure comp. They set how often it re-evaluates, at which failure
 * severities coagulopathy, acidosis and encephalopathy start being raised and how far, and when a
 * terminal cardiac arrest can be rolled and how likely it is.
 */
using Verse;

namespace MIFB.Health
{
    public sealed class HediffCompProperties_LiverFailure : HediffCompProperties
    {
        public int tickInterval = 250;
        public int terminalCheckInterval = 2500;

        /// <summary>
        /// Start severities are compared with the liver failure hediff's own severity; each
        /// TargetAtTerminal value scales the floor its downstream hediff is raised to.
        /// </summary>
        public float coagulopathyStartSeverity = 0.45f;
        public float acidosisStartSeverity = 0.65f;
        public float coagulopathyTargetAtTerminal = 1f;
        public float acidosisTargetAtTerminal = 0.30f;

        public float encephalopathyStartSeverity = 0.60f;
        public float encephalopathyTargetFactor = 1f;
        public float encephalopathySeverityPerDay = 0.75f;
        public float encephalopathyTerminalThreshold = 0.85f;

        public float acidosisTerminalThreshold = 0.80f;
        public float liverFailureTerminalThreshold = 0.95f;
        public int minTicksBeforeTerminalCardiacArrest = 24000;
        /// <summary>
        /// With all three bonuses active, one terminal check rolls 0.03 + 0.05 + 0.04 + 0.06 =
        /// 0.18.
        /// </summary>
        public float baseCardiacArrestChance = 0.03f;
        public float acidosisTerminalChanceBonus = 0.05f;
        public float encephalopathyTerminalChanceBonus = 0.04f;
        public float zeroLiverFunctionChanceBonus = 0.06f;

        public HediffCompProperties_LiverFailure()
        {
            compClass = typeof(HediffComp_LiverFailure);
        }
    }
}
