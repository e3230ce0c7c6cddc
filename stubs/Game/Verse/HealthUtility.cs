// Stand-in for the host game's HealthUtility: hediff severity helpers.
using System.Linq;

namespace Verse
{
    public static partial class HealthUtility
    {
        public static void AdjustSeverity(Pawn pawn, HediffDef hdDef, float sevOffset)
        {
            if (sevOffset == 0f) return;
            Hediff h = pawn.health.hediffSet.GetFirstHediffOfDef(hdDef);
            if (h != null) h.Severity += sevOffset;
            else if (sevOffset > 0f) { h = HediffMaker.MakeHediff(hdDef, pawn); h.Severity = sevOffset; pawn.health.AddHediff(h); }
        }
        /// <summary>
        /// Fixed here; the game works it out from the pawn's bleed rate.
        /// </summary>
        public static int TicksUntilDeathDueToBloodLoss(Pawn pawn) => int.MaxValue;
    }
}
