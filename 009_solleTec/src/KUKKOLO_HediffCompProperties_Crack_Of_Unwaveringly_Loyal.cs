/*
 * Hediff comp properties whose constructor sets the comp class to
 * KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal, so these properties create that comp.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace solleTec
{
    public class KUKKOLO_HediffCompProperties_Crack_Of_Unwaveringly_Loyal : HediffCompProperties
    {
        public KUKKOLO_HediffCompProperties_Crack_Of_Unwaveringly_Loyal() => this.compClass = typeof(KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal);
    }
}
