/*
 * Shows a quest timer as hours left: floored whole hours above one hour, and hours floored to one
 * decimal at or below it. Historical quests show nothing.
 */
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
            string timeLeft;
            if (TicksLeft > GenDate.TicksPerHour) 
            {
                timeLeft = "PeriodHours".Translate(Mathf.Floor((float)TicksLeft / (float)GenDate.TicksPerHour));
            }
            else
            {
                // e.g. TicksLeft 1250 at 2500 ticks per hour gives 12500 / 2500 = 5, floored and
                // divided by 10 = 0.5.
                float hoursLeft = (float)TicksLeft * 10f / (float)GenDate.TicksPerHour;
                hoursLeft = Mathf.Floor(hoursLeft) / 10f;
                timeLeft = "PeriodHours".Translate(hoursLeft.ToString());
            }
            return "KUKKOLO_Timelimit".Translate(timeLeft);
        }
    }
}
