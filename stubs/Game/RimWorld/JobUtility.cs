// Stand-in for the host game's JobUtility: job report text.
using Verse;

namespace RimWorld
{
    public static partial class JobUtility
    {
        public static string GetResolvedJobReport(string baseText, LocalTargetInfo a) => baseText.Replace("TargetA", a.Thing?.LabelShort ?? a.ToString());
        public static string GetResolvedJobReport(string baseText, LocalTargetInfo a, LocalTargetInfo b, LocalTargetInfo c) => GetResolvedJobReport(baseText, a);
    }
}
