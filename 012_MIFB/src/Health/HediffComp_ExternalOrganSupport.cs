/*
 * Watches a hediff standing for external organ support. When the pawn is out of any bed, the
 * support is handed to the dislodgement handler; while the pawn lies in bed on life support, the
 * supported systems are stabilized. The work itself is done by LifeSupportBridgeUtility, and this
 * comp only decides when to call it, every checkInterval ticks.
 */
using RimWorld;
using Verse;
using MIFB.Utilities;

namespace MIFB.Health
{
    public sealed class HediffComp_ExternalOrganSupport : HediffComp
    {
        private HediffCompProperties_ExternalOrganSupport Props
        {
            get { return (HediffCompProperties_ExternalOrganSupport)props; }
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            Pawn pawn = parent.pawn;
            if (pawn == null || pawn.Dead)
            {
                return;
            }

            // A pawn that can no longer carry the support loses the hediff here, before the
            // interval gate, so removal is never delayed.
            if (pawn.Destroyed || pawn.IsShambler || pawn.health == null || pawn.health.hediffSet == null)
            {
                pawn.health?.RemoveHediff(parent);
                return;
            }

            if (!pawn.IsHashIntervalTick(Props.checkInterval))
            {
                return;
            }

            // The bed check returns after dislodgement, so dislodgement and stabilization never
            // run in the same check.
            if (RestUtility.CurrentBed(pawn) == null)
            {
                LifeSupportBridgeUtility.HandleSupportDislodgement(pawn, parent);
                return;
            }

            if (LifeSupportBridgeUtility.IsOnLifeSupport(pawn))
            {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
            }
        }
    }
}
