using Verse;
using RimWorld;
using UnityEngine;

namespace solleTec;

public class KUKKOLO_QuestPart_Delay : QuestPart_Delay
{
    public override string ExpiryInfoPart
    {
        get
        {
            if (quest.Historical)
            {
                return null;
            }
            string text;
            // Over one hour left shows whole hours, rounded down.
            if (TicksLeft > GenDate.TicksPerHour) 
            {
                text = "PeriodHours".Translate(Mathf.Floor((float)TicksLeft / (float)GenDate.TicksPerHour));
            }
            else
            {
                // Under an hour shows tenths: 1250 ticks at 2500 per hour gives 5.0, floored and
                // divided to 0.5 hours.
                float num = (float)TicksLeft * 10f / (float)GenDate.TicksPerHour;
                num = Mathf.Floor(num) / 10f;
                text = "PeriodHours".Translate(num.ToString());
            }
            return "KUKKOLO_Timelimit".Translate(text);
        }
    }
}
