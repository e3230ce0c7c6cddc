/*
 * Builds the deconstruct job used during a recapture operation. It reuses the base
 * building-removal toils and then adds one atomic toil that asks the recapture lord toil to
 * rebuild every member's duty. Work is clamped between 20 and 800, Construction XP is given only
 * for buildings with a non-empty cost list, and the player cannot interrupt the job.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;
using Verse.AI;
using Verse.AI.Group;
using UnityEngine;

namespace solleTec
{
    public class KUKKOLO_JobDriver_Deconstruct : JobDriver_RemoveBuilding
    {
        private const float MaxDeconstructWork = 800f;

        private const float MinDeconstructWork = 20f;

        protected override DesignationDef Designation => DesignationDefOf.Deconstruct;

        /// <summary>
        /// While the pawn is still walking, the report shows the generic Goto text rather than the
        /// removal text.
        /// </summary>
        public override string GetReport()
        {
            if (base.pawn != null && base.pawn.pather != null && base.pawn.pather.Moving)
            {
                return JobDefOf.Goto.reportString;
            }

            return base.GetReport();
        }

        /// <summary>
        /// Clamps the building's WorkToBuild: a 1500-work wall needs 800, and a 10-work fence needs
        /// 20.
        /// </summary>
        protected override float TotalNeededWork => Mathf.Clamp(base.Building.GetStatValue(StatDefOf.WorkToBuild), MinDeconstructWork, MaxDeconstructWork);

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            return base.pawn.Reserve(base.Target, base.job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOn(() => base.Building == null);

            foreach (Toil item in base.MakeNewToils())
            {
                yield return item;
            }

            // Runs after the removal toils, so duties are rebuilt only once the building is gone.
            Toil toil = Toils_General.DoAtomic(delegate
            {
                Lord lord = base.pawn.GetLord();

                if (lord != null)
                {
                    KUKKOLO_LordToil_OperationRecapture? lordToil = lord.CurLordToil as KUKKOLO_LordToil_OperationRecapture;

                    if (lordToil != null)
                    {
                        lordToil.UpdateAllDuties();
                    }
                }
            });
            yield return toil;
        }
        protected override void FinishedRemoving()
        {
            base.Target.Destroy(DestroyMode.Deconstruct);
            base.pawn.records.Increment(RecordDefOf.ThingsDeconstructed);
        }
        protected override void TickAction()
        {
            // Buildings with an empty adjusted cost list give no Construction experience.
            if (base.pawn.skills != null && CostListCalculator.CostListAdjusted(base.Building.def, base.Building.Stuff).Count > 0)
            {
                base.pawn.skills.Learn(SkillDefOf.Construction, 0.25f);
            }
        }


        public override bool PlayerInterruptable => false;
    }
}
