/*
 * Gives other code this mod's hediff defs as named properties. Each property access looks its def
 * up again in the def database instead of caching it, and returns null when no def of that name is
 * loaded.
 */
using Verse;

namespace MIFB.Defs
{
    public static class MIFB_HediffDefOf
    {
        public static HediffDef MIFB_MissingHeartCardiacArrest => Get("MIFB_MissingHeartCardiacArrest");
        public static HediffDef MIFB_TraumaticHeartCardiacArrest => Get("MIFB_TraumaticHeartCardiacArrest");
        public static HediffDef MIFB_RespiratoryFailure => Get("MIFB_RespiratoryFailure");
        public static HediffDef MIFB_AcuteRenalFailure => Get("MIFB_AcuteRenalFailure");
        public static HediffDef MIFB_Uremia => Get("MIFB_Uremia");
        public static HediffDef MIFB_AcuteLiverFailure => Get("MIFB_AcuteLiverFailure");
        public static HediffDef MIFB_HepaticEncephalopathy => Get("MIFB_HepaticEncephalopathy");

        private static HediffDef Get(string defName)
        {
            return DefDatabase<HediffDef>.GetNamedSilentFail(defName);
        }
    }
}
