/*
 * Decides whether a death from a required capacity can be held off, and turns that death into an
 * organ-failure bridge hediff. CanSuppressRequiredCapacityDeath answers yes for pawns with a brain
 * and core part when the capacity has active life support or is blood pumping, breathing, blood
 * filtration or metabolism. EnsureBridgeForRequiredCapacityDeath then dispatches the same
 * capacities to the capacity-death methods of BridgeHediffUtility.
 */
using MIFB.Defs;
using RimWorld;
using Verse;

namespace MIFB.Utilities {
    public static class DeathInterceptionUtility {
        /// <summary>
        /// The brain and core-part checks run before the life-support check, so support does not
        /// suppress death for a pawn missing either. Any unsupported capacity outside the four
        /// named ones gives false.
        /// </summary>
        public static bool CanSuppressRequiredCapacityDeath(Pawn pawn, PawnCapacityDef capacity) {
            if (!IsSafeRuntimePawn(pawn)) {
                return false;
            }

            if (OrganStatusUtility.BrainMissingOrDestroyed(pawn)) {
                return false;
            }

            if (OrganStatusUtility.CorePartMissingOrDestroyed(pawn)) {
                return false;
            }

            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, capacity)) {
                return true;
            }

            if (capacity == PawnCapacityDefOf.BloodPumping) {
                return true;
            }

            if (capacity == PawnCapacityDefOf.Breathing) {
                return true;
            }

            if (OrganStatusUtility.CapacityNamed(capacity, "BloodFiltration")) {
                return true;
            }

            if (OrganStatusUtility.CapacityNamed(capacity, "Metabolism")) {
                return true;
            }

            return false;
        }

        public static void EnsureBridgeForRequiredCapacityDeath(Pawn pawn, PawnCapacityDef capacity) {
            if (!IsSafeRuntimePawn(pawn)) {
                return;
            }

            // A supported capacity stabilizes and returns here, so the capacity-specific routes
            // below run only without support.
            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, capacity)) {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            if (capacity == PawnCapacityDefOf.BloodPumping) {
                BridgeHediffUtility.EnsureCirculatoryCollapseForCapacityDeath(pawn);
                return;
            }

            if (capacity == PawnCapacityDefOf.Breathing) {
                BridgeHediffUtility.EnsureRespiratoryFailureForCapacityDeath(pawn);
                return;
            }

            if (OrganStatusUtility.CapacityNamed(capacity, "BloodFiltration")) {
                bool kidneyCritical = OrganStatusUtility.KidneyFunctionCriticallyLow(pawn) ||
                                      BridgeHediffUtility.HasRenalFailureBridge(pawn);

                bool liverCritical = OrganStatusUtility.LiverFunctionCriticallyLow(pawn) ||
                                     BridgeHediffUtility.HasLiverFailureBridge(pawn);

                // Both bridges can be added in one call when kidney and liver are both critical,
                // and a present bridge hediff alone counts as critical.
                bool producedSystemicResult = false;

                // Route to whichever of renal or liver failure is critical, and
                // fall back to renal failure when neither is.
                if (kidneyCritical) {
                    BridgeHediffUtility.EnsureRenalFailureForCapacityDeath(pawn);
                    producedSystemicResult = true;
                }

                if (liverCritical) {
                    BridgeHediffUtility.EnsureLiverFailureForCapacityDeath(pawn);
                    producedSystemicResult = true;
                }

                // With neither organ critical, renal failure is the fallback cause.
                if (!producedSystemicResult) {
                    BridgeHediffUtility.EnsureRenalFailureForCapacityDeath(pawn);
                }

                return;
            }

            if (OrganStatusUtility.CapacityNamed(capacity, "Metabolism")) {
                BridgeHediffUtility.EnsureLiverFailureForCapacityDeath(pawn);
                return;
            }
        }

        /// <summary>
        /// Same filter as the private copy in BridgeHediffUtility; a false result makes both public
        /// methods refuse or do nothing.
        /// </summary>
        private static bool IsSafeRuntimePawn(Pawn pawn) {
            return pawn != null
                && !pawn.Destroyed
                && !pawn.Dead
                && pawn.MapHeld != null
                && pawn.mindState != null
                && pawn.health?.hediffSet != null
                && pawn.RaceProps != null
                && pawn.RaceProps.Humanlike
                && !pawn.IsShambler;
        }
    }
}
