// Stand-in for the host game's HediffCompProperties_SeverityPerDay: a severity that changes by a rate a day.
namespace Verse
{
    public partial class HediffCompProperties_SeverityPerDay : HediffCompProperties
    {
        public bool showHoursToRecover;
        public float severityPerDay;
        public HediffCompProperties_SeverityPerDay() { compClass = typeof(HediffComp_SeverityPerDay); }
    }

    public partial class HediffComp_SeverityPerDay : HediffComp
    {
        public override void CompPostTick(ref float severityAdjustment)
        {
            if (Pawn.IsHashIntervalTick(200)) severityAdjustment += ((HediffCompProperties_SeverityPerDay)props).severityPerDay / 300f;
        }
    }
}
