/*
 * Runs the base take-and-exit job, in which the job's item is carried to the exit and off the map,
 * but only for a pawn item. While a pawn is being taken, the report uses the vanilla rescue
 * wording instead of the base text.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace solleTec
{
    public class KUKKOLO_JobDriver_EscapeAndRescue : JobDriver_TakeAndExitMap
    {        
        protected Pawn Takee
        {
            get
            {
                if (base.Item is Pawn)
                {
                    return (Pawn)base.Item;
                }
                return null;
            }
        }
        public override string GetReport()
        {
            if (this.Takee == null)
            {
                return base.GetReport();
            }
            return JobUtility.GetResolvedJobReport(JobDefOf.Rescue.reportString, this.Takee);
        }
        protected override IEnumerable<Toil> MakeNewToils()
        {
            // The fail condition is registered before any base toil is yielded, so it guards every
            // base toil and ends the job once the item is no longer a pawn.
            ToilFailConditions.FailOn(this, () => Takee == null);
            foreach (var toil in base.MakeNewToils())
            {
                yield return toil;
            }
            yield break;
        }
    }
}
