/*
 * Holds the XML-set options for the external organ support comp and answers which pawn capacities
 * that support covers. The constructor binds the comp class, so a hediff listing these properties
 * gets a HediffComp_ExternalOrganSupport.
 */
using RimWorld;
using Verse;
using MIFB.Utilities;

namespace MIFB.Health
{
    public sealed class HediffCompProperties_ExternalOrganSupport : HediffCompProperties
    {
        public bool supportsBreathing;
        public bool supportsBloodPumping;
        public bool supportsBloodFiltration;
        public bool supportsMetabolism;
        public float dislodgementTraumaSeverity = 0.25f;
        /// <summary>
        /// Ticks between support checks in the comp; the default 120 means about one check every
        /// two seconds of game time.
        /// </summary>
        public int checkInterval = 120;

        public HediffCompProperties_ExternalOrganSupport()
        {
            compClass = typeof(HediffComp_ExternalOrganSupport);
        }

        /// <summary>
        /// Breathing and blood pumping are matched against the core capacity defs by reference and
        /// return their flag directly, so they never fall through. Filtration and metabolism are
        /// matched by def name and count only when their flag is set; any other capacity gives
        /// false.
        /// </summary>
        public bool SupportsCapacity(PawnCapacityDef capacity)
        {
            if (capacity == PawnCapacityDefOf.Breathing)
            {
                return supportsBreathing;
            }

            if (capacity == PawnCapacityDefOf.BloodPumping)
            {
                return supportsBloodPumping;
            }

            if (supportsBloodFiltration && OrganStatusUtility.CapacityNamed(capacity, "BloodFiltration"))
            {
                return true;
            }

            if (supportsMetabolism && OrganStatusUtility.CapacityNamed(capacity, "Metabolism"))
            {
                return true;
            }

            return false;
        }
    }
}
