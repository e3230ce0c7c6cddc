/*
 * Name-based hediff helpers: each looks up the def with GetNamedSilentFail and returns 0, null or
 * nothing when the name does not resolve. Ensure, EnsureAtLeast and DriveToward build on one
 * another and never lower an existing hediff's severity.
 */
using System.Linq;
using RimWorld;
using Verse;

namespace MIFB.Utilities {
    public static class HediffSeverityUtility {
        /// <summary>
        /// Sums severity over every instance of the def, so two copies at 0.3 and 0.2 give 0.5.
        /// </summary>
        public static float GetTotalSeverity(Pawn pawn, string defName) {
            HediffDef def = DefDatabase<HediffDef>.GetNamedSilentFail(defName);
            if (def == null) {
                return 0f;
            }

            return pawn.health.hediffSet.hediffs
                .Where(hediff => hediff.def == def)
                .Sum(hediff => hediff.Severity);
        }

        public static Hediff GetFirst(Pawn pawn, string defName) {
            HediffDef def = DefDatabase<HediffDef>.GetNamedSilentFail(defName);
            if (def == null) {
                return null;
            }

            return pawn.health.hediffSet.GetFirstHediffOfDef(def);
        }

        /// <summary>
        /// Unlike BridgeHediffUtility.EnsureHediff, an existing instance keeps its severity;
        /// initialSeverity applies only to a newly added one.
        /// </summary>
        public static Hediff Ensure(Pawn pawn, string defName, float initialSeverity = 0.001f) {
            HediffDef def = DefDatabase<HediffDef>.GetNamedSilentFail(defName);
            if (def == null) {
                return null;
            }

            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(def);
            if (existing != null) {
                return existing;
            }

            Hediff hediff = HediffMaker.MakeHediff(def, pawn);
            hediff.Severity = initialSeverity;

            pawn.health.AddHediff(hediff);
            return hediff;
        }

        public static void EnsureAtLeast(Pawn pawn, string defName, float severity) {
            Hediff hediff = Ensure(pawn, defName, severity);
            if (hediff != null && hediff.Severity < severity) {
                hediff.Severity = severity;
            }
        }

        /// <summary>
        /// Raises severity by the per-day rate scaled to tickInterval and caps it at the target; it
        /// never lowers severity. With a 60000-tick day, 0.5 per day over 250 ticks adds about
        /// 0.0021.
        /// </summary>
        public static void DriveToward(Pawn pawn, string defName, float targetSeverity, float severityPerDay, int tickInterval, float minInitialSeverity = 0.001f) {
            Hediff hediff = Ensure(pawn, defName, minInitialSeverity);
            if (hediff == null) {
                return;
            }

            if (hediff.Severity < targetSeverity) {
                hediff.Severity += severityPerDay * tickInterval / GenDate.TicksPerDay;

                if (hediff.Severity > targetSeverity) {
                    hediff.Severity = targetSeverity;
                }
            }
        }

        /// <summary>
        /// A zero-width range acts as a step at to; otherwise the result is clamped to 0..1, so
        /// from 0.2 to 0.6 with value 0.5 gives 0.75.
        /// </summary>
        public static float InverseLerpClamped(float from, float to, float value) {
            if (to - from == 0f) {
                return value >= to ? 1f : 0f;
            }

            float t = (value - from) / (to - from);

            if (t < 0f) return 0f;
            if (t > 1f) return 1f;
            return t;
        }
    }
}
