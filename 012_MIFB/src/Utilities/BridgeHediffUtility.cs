/*
 * Keeps synthetic organ-failure hediffs on humanlike pawns in line with the real state of the
 * heart, lungs, kidneys and liver, using readings and thresholds from OrganStatusUtility. For
 * lungs, kidneys and liver, a FromCurrentStatus method adds the failure once organ function drops
 * to a trigger threshold. It holds the failure until function reaches a recovery threshold and the
 * matching capacity is no longer critically low, refreshing severity meanwhile. A ForCapacityDeath
 * method adds the failure outright with a severity floor. The heart methods choose between a
 * missing-heart and a traumatic-heart arrest hediff. Each organ and heart method first passes
 * IsSafeRuntimePawn and defers to LifeSupportBridgeUtility when the capacity is supported.
 */
using MIFB.Defs;
using RimWorld;
using Verse;

namespace MIFB.Utilities {
    public static class BridgeHediffUtility {
        /// <summary>
        /// Severity floor for the ForCapacityDeath methods: if the larger of the organ-based and
        /// capacity-based severities is 0.3, the hediff gets 0.55 instead, while 0.8 stays 0.8.
        /// </summary>
        private const float CapacityDeathMinimumFailureSeverity = 0.55f;

        /// <summary>
        /// Gate for the organ methods here: a null, destroyed or dead pawn, one with no MapHeld,
        /// mind state or hediff set, a non-humanlike race, or a shambler gives false, and the
        /// caller then returns without touching hediffs. The &amp;&amp; chain short-circuits, so
        /// later members are read only on a non-null pawn.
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

        /// <summary>
        /// A null def gives false instead of throwing; the pawn itself is not null-checked, so
        /// callers must pass a pawn with health data.
        /// </summary>
        public static bool HasHediff(Pawn pawn, HediffDef def) {
            return def != null && pawn.health.hediffSet.HasHediff(def);
        }

        public static Hediff EnsureHediff(Pawn pawn, HediffDef def) {
            // Adds the hediff at severity 1, or resets an existing one to 1.
            return EnsureHediff(pawn, def, 1f);
        }

        /// <summary>
        /// Returns null without change for a null def, a pawn lacking health data, or a dead pawn.
        /// If the def is already present, its first instance is set to the given severity even when
        /// that is lower, so this can reduce severity; otherwise a new hediff with no body part is
        /// created, set and added.
        /// </summary>
        public static Hediff EnsureHediff(Pawn pawn, HediffDef def, float severity) {
            if (def == null || pawn?.health?.hediffSet == null || pawn.Dead) {
                return null;
            }

            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(def);
            if (existing != null) {
                existing.Severity = severity;
                return existing;
            }

            Hediff hediff = HediffMaker.MakeHediff(def, pawn);
            hediff.Severity = severity;

            pawn.health.AddHediff(hediff);
            return hediff;
        }

        /// <summary>
        /// Removes only the first instance of the def; a null def or missing health data is a quiet
        /// no-op.
        /// </summary>
        public static void RemoveHediffIfPresent(Pawn pawn, HediffDef def) {
            if (def == null || pawn?.health?.hediffSet == null) {
                return;
            }

            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(def);
            if (existing != null) {
                pawn.health.RemoveHediff(existing);
            }
        }

        /// <summary>
        /// Presence checks used by the renal and liver routing; through HasHediff they give false
        /// when the def did not load.
        /// </summary>
        public static bool HasRespiratoryFailureBridge(Pawn pawn) {
            return HasHediff(pawn, MIFB_HediffDefOf.MIFB_RespiratoryFailure);
        }

        public static bool HasRenalFailureBridge(Pawn pawn) {
            return HasHediff(pawn, MIFB_HediffDefOf.MIFB_AcuteRenalFailure);
        }

        public static bool HasLiverFailureBridge(Pawn pawn) {
            return HasHediff(pawn, MIFB_HediffDefOf.MIFB_AcuteLiverFailure);
        }

        /// <summary>
        /// Mirrors the heart's condition: a missing or destroyed heart gets the missing-heart
        /// arrest, any heart below full health gets the traumatic arrest, and a fully healthy heart
        /// loses both. Because full health allows only 0.001 of slack, a heart at 9.5 of 10 already
        /// counts as damaged here.
        /// </summary>
        public static void EnsureHeartBridgeFromCurrentStatus(Pawn pawn) {
            if (!IsSafeRuntimePawn(pawn)) {
                return;
            }

            // Do not add circulatory failure when blood pumping is currently
            // held up by active life support.
            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, PawnCapacityDefOf.BloodPumping)) {
                // Returning right after stabilizing means neither heart hediff is added or removed
                // while support holds pumping up, so any earlier bridge hediff stays as it is.
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            HeartStatus status = OrganStatusUtility.GetHeartStatus(pawn);

            // This test must come first: a missing heart also reports IsFullHealth as false, so
            // falling through would replace the missing-heart hediff with the traumatic one.
            if (status.MissingOrDestroyed) {
                EnsureHediff(pawn, MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest);
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest);
                return;
            }

            if (!status.IsFullHealth) {
                EnsureHediff(pawn, MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest);
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest);
            } else {
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest);
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest);
            }
        }

        /// <summary>
        /// Stricter variant of the status sync: damage adds the traumatic arrest only once
        /// OrganStatusUtility judges the heart severely damaged at its default threshold.
        /// </summary>
        public static void EnsureHeartBridgeIfMissingOrSevere(Pawn pawn) {
            if (!IsSafeRuntimePawn(pawn)) {
                return;
            }

            // Do not add circulatory failure when the capacity is currently held up
            // by active life support.
            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, PawnCapacityDefOf.BloodPumping)) {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            HeartStatus status = OrganStatusUtility.GetHeartStatus(pawn);

            if (status.MissingOrDestroyed) {
                EnsureHediff(pawn, MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest);
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest);
                return;
            }

            if (OrganStatusUtility.HeartSeverelyDamaged(pawn, OrganStatusUtility.DefaultSevereHeartDamageThreshold)) {
                EnsureHediff(pawn, MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest);
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest);
            } else if (status.IsFullHealth) {
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest);
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest);
            }
        }

        /// <summary>
        /// Used when blood pumping would kill the pawn: missing and severely damaged hearts get the
        /// same bridge hediffs as above, and any other heart, including a healthy one, is sent into
        /// the CardiacArrest hediff instead of having bridges cleared.
        /// </summary>
        public static void EnsureCirculatoryCollapseForCapacityDeath(Pawn pawn) {
            if (!IsSafeRuntimePawn(pawn)) {
                return;
            }

            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, PawnCapacityDefOf.BloodPumping)) {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            HeartStatus heartStatus = OrganStatusUtility.GetHeartStatus(pawn);

            if (heartStatus.MissingOrDestroyed) {
                EnsureHediff(pawn, MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest);
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest);
                return;
            }

            if (OrganStatusUtility.HeartSeverelyDamaged(pawn, OrganStatusUtility.DefaultSevereHeartDamageThreshold)) {
                EnsureHediff(pawn, MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest);
                RemoveHediffIfPresent(pawn, MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest);
                return;
            }

            EnsureMoreInjuriesCardiacArrest(pawn);
        }

        /// <summary>
        /// Adds the respiratory bridge when lung function is at or below the trigger threshold, and
        /// keeps it with refreshed severity until function reaches the recovery threshold and
        /// breathing is no longer critically low. Between the two thresholds an absent hediff is
        /// not added and a present one is not removed, so a reading hovering there does not toggle
        /// it.
        /// </summary>
        public static void EnsureRespiratoryFailureFromCurrentStatus(Pawn pawn) {
            HediffDef respiratoryDef = MIFB_HediffDefOf.MIFB_RespiratoryFailure;

            if (respiratoryDef == null || !IsSafeRuntimePawn(pawn)) {
                return;
            }

            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, PawnCapacityDefOf.Breathing)) {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            LungStatus lungStatus = OrganStatusUtility.GetLungStatus(pawn);
            // Read before any change, so it tells whether the bridge was already present when this
            // call began; the trigger branch does not use it.
            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(respiratoryDef);

            if (lungStatus.FunctionFraction <= OrganStatusUtility.RespiratoryFailureTriggerThreshold) {
                float lungSeverity = OrganStatusUtility.RespiratoryFailureSeverityFromLungFunction(
                    lungStatus.FunctionFraction
                );

                // EnsureHediff overwrites severity, so in this branch the lung reading alone sets
                // it, even if a capacity-based value was higher before.
                EnsureHediff(pawn, respiratoryDef, lungSeverity);
            } else if (existing != null) {
                // Clear the synthetic failure only after the actual reading has
                // recovered, unless capacity itself is still critically low.
                bool shouldClear = lungStatus.FunctionFraction >= OrganStatusUtility.RespiratoryFailureRecoveryThreshold &&
                                   !LifeSupportBridgeUtility.EffectiveCapacityCriticallyLow(
                                       pawn,
                                       PawnCapacityDefOf.Breathing
                                   );

                if (shouldClear) {
                    pawn.health.RemoveHediff(existing);
                } else {
                    float lungSeverity =
                        OrganStatusUtility.RespiratoryFailureSeverityFromLungFunction(
                            lungStatus.FunctionFraction
                        );

                    float capacitySeverity =
                        OrganStatusUtility.FailureSeverityFromCapacityLevel(
                            OrganStatusUtility.GetCapacityLevel(
                                pawn,
                                PawnCapacityDefOf.Breathing
                            )
                        );

                    // The larger value wins, so either a poor lung reading or a critically low
                    // breathing capacity keeps severity up; a lung-based 0.4 and a capacity-based
                    // 0.7 give 0.7.
                    existing.Severity = OrganStatusUtility.Max(
                        lungSeverity,
                        capacitySeverity
                    );
                }
            }
        }

        /// <summary>
        /// Used when breathing would kill the pawn: adds or updates the respiratory bridge
        /// regardless of thresholds, at the larger of the lung-based and capacity-based severities
        /// but not below the 0.55 floor.
        /// </summary>
        public static void EnsureRespiratoryFailureForCapacityDeath(Pawn pawn) {
            HediffDef respiratoryDef = MIFB_HediffDefOf.MIFB_RespiratoryFailure;

            if (respiratoryDef == null || !IsSafeRuntimePawn(pawn)) {
                return;
            }

            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, PawnCapacityDefOf.Breathing)) {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            LungStatus lungStatus = OrganStatusUtility.GetLungStatus(pawn);
            float lungSeverity = OrganStatusUtility.RespiratoryFailureSeverityFromLungFunction(
                lungStatus.FunctionFraction
            );

            float capacitySeverity = OrganStatusUtility.FailureSeverityFromCapacityLevel(
                OrganStatusUtility.GetCapacityLevel(pawn, PawnCapacityDefOf.Breathing)
            );

            float severity = OrganStatusUtility.Max(lungSeverity, capacitySeverity);
            if (severity < CapacityDeathMinimumFailureSeverity) {
                severity = CapacityDeathMinimumFailureSeverity;
            }

            Hediff existing = EnsureHediff(pawn, respiratoryDef, severity);
            if (existing != null && existing.Severity < severity) {
                existing.Severity = severity;
            }
        }

        /// <summary>
        /// Kidney counterpart of the respiratory sync, with blood filtration looked up by capacity
        /// name. A recovered kidney reading does not hold the renal bridge if the liver is
        /// critically low or carries its own bridge, so the failure is then left to the liver.
        /// </summary>
        public static void EnsureRenalFailureFromCurrentStatus(Pawn pawn) {
            HediffDef renalDef = MIFB_HediffDefOf.MIFB_AcuteRenalFailure;

            if (renalDef == null || !IsSafeRuntimePawn(pawn)) {
                return;
            }

            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, "BloodFiltration")) {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            OrganFunctionStatus kidneyStatus = OrganStatusUtility.GetKidneyStatus(pawn);
            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(renalDef);

            if (kidneyStatus.FunctionFraction <= OrganStatusUtility.RenalFailureTriggerThreshold) {
                float kidneySeverity = OrganStatusUtility.RenalFailureSeverityFromKidneyFunction(
                    kidneyStatus.FunctionFraction
                );

                EnsureHediff(pawn, renalDef, kidneySeverity);
            } else if (existing != null) {
                // Clear the synthetic renal-failure bridge once the kidneys have
                // recovered and either the liver is carrying the failure or blood
                // filtration is no longer critically low.
                bool shouldClear = kidneyStatus.FunctionFraction >= OrganStatusUtility.RenalFailureRecoveryThreshold &&
                                   (
                                       OrganStatusUtility.LiverFunctionCriticallyLow(pawn) ||
                                       HasLiverFailureBridge(pawn) ||
                                       !LifeSupportBridgeUtility.EffectiveCapacityCriticallyLow(
                                           pawn,
                                           "BloodFiltration"
                                       )
                                   );

                if (shouldClear) {
                    pawn.health.RemoveHediff(existing);
                } else {
                    float kidneySeverity =
                        OrganStatusUtility.RenalFailureSeverityFromKidneyFunction(
                            kidneyStatus.FunctionFraction
                        );

                    float capacitySeverity =
                        OrganStatusUtility.FailureSeverityFromCapacityLevel(
                            OrganStatusUtility.GetCapacityLevel(
                                pawn,
                                "BloodFiltration"
                            )
                        );

                    // Same max rule as the lungs: the higher of the kidney-based and
                    // filtration-based severities.
                    existing.Severity = OrganStatusUtility.Max(
                        kidneySeverity,
                        capacitySeverity
                    );
                }
            }
        }

        /// <summary>
        /// Used when blood filtration would kill the pawn: adds the renal bridge at a floored
        /// severity, unless the kidneys have recovered and the liver is critical, in which case the
        /// death goes to the liver bridge instead.
        /// </summary>
        public static void EnsureRenalFailureForCapacityDeath(Pawn pawn) {
            HediffDef renalDef = MIFB_HediffDefOf.MIFB_AcuteRenalFailure;

            if (renalDef == null || !IsSafeRuntimePawn(pawn)) {
                return;
            }

            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, "BloodFiltration")) {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            OrganFunctionStatus kidneyStatus = OrganStatusUtility.GetKidneyStatus(pawn);

            // If real liver damage is already routing the death, do not ALSO
            // synthesize renal failure. Keep the causal chain singular.
            if (kidneyStatus.FunctionFraction >= OrganStatusUtility.RenalFailureRecoveryThreshold &&
                (OrganStatusUtility.LiverFunctionCriticallyLow(pawn) || HasLiverFailureBridge(pawn))) {
                // This call runs the liver method's own checks, including its Metabolism
                // life-support test, so it may stabilize instead of adding the liver bridge.
                EnsureLiverFailureForCapacityDeath(pawn);
                return;
            }

            float kidneySeverity = OrganStatusUtility.RenalFailureSeverityFromKidneyFunction(
                kidneyStatus.FunctionFraction
            );

            float capacitySeverity = OrganStatusUtility.FailureSeverityFromCapacityLevel(
                OrganStatusUtility.GetCapacityLevel(
                    pawn,
                    "BloodFiltration"
                )
            );

            float severity = OrganStatusUtility.Max(kidneySeverity, capacitySeverity);
            if (severity < CapacityDeathMinimumFailureSeverity) {
                severity = CapacityDeathMinimumFailureSeverity;
            }

            Hediff existing = EnsureHediff(pawn, renalDef, severity);
            if (existing != null && existing.Severity < severity) {
                existing.Severity = severity;
            }
        }

        /// <summary>
        /// Liver counterpart of the respiratory sync, using Metabolism as the capacity; the bridge
        /// stays while Metabolism is critically low even after the liver reading passes the
        /// recovery threshold.
        /// </summary>
        public static void EnsureLiverFailureFromCurrentStatus(Pawn pawn) {
            HediffDef liverDef = MIFB_HediffDefOf.MIFB_AcuteLiverFailure;

            if (liverDef == null || !IsSafeRuntimePawn(pawn)) {
                return;
            }

            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, "Metabolism")) {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            OrganFunctionStatus liverStatus = OrganStatusUtility.GetLiverStatus(pawn);
            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(liverDef);

            if (liverStatus.FunctionFraction <= OrganStatusUtility.LiverFailureTriggerThreshold) {
                float liverSeverity = OrganStatusUtility.LiverFailureSeverityFromLiverFunction(
                    liverStatus.FunctionFraction
                );

                EnsureHediff(pawn, liverDef, liverSeverity);
            } else if (existing != null) {
                // Preserve the synthetic liver-failure bridge while Metabolism is
                // still critically low.
                bool shouldClear = liverStatus.FunctionFraction >= OrganStatusUtility.LiverFailureRecoveryThreshold &&
                                   !LifeSupportBridgeUtility.EffectiveCapacityCriticallyLow(
                                       pawn,
                                       "Metabolism"
                                   );

                if (shouldClear) {
                    pawn.health.RemoveHediff(existing);
                } else {
                    float liverSeverity =
                        OrganStatusUtility.LiverFailureSeverityFromLiverFunction(
                            liverStatus.FunctionFraction
                        );

                    float capacitySeverity =
                        OrganStatusUtility.FailureSeverityFromCapacityLevel(
                            OrganStatusUtility.GetCapacityLevel(
                                pawn,
                                "Metabolism"
                            )
                        );

                    existing.Severity = OrganStatusUtility.Max(
                        liverSeverity,
                        capacitySeverity
                    );
                }
            }
        }

        /// <summary>
        /// Used for deaths routed to the liver, whether from a Metabolism death or the renal
        /// redirect; forces the liver bridge at the larger of the liver-based and Metabolism-based
        /// severities, floored at 0.55.
        /// </summary>
        public static void EnsureLiverFailureForCapacityDeath(Pawn pawn) {
            HediffDef liverDef = MIFB_HediffDefOf.MIFB_AcuteLiverFailure;

            if (liverDef == null || !IsSafeRuntimePawn(pawn)) {
                return;
            }

            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, "Metabolism")) {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            OrganFunctionStatus liverStatus = OrganStatusUtility.GetLiverStatus(pawn);

            float liverSeverity = OrganStatusUtility.LiverFailureSeverityFromLiverFunction(
                liverStatus.FunctionFraction
            );

            float capacitySeverity = OrganStatusUtility.FailureSeverityFromCapacityLevel(
                OrganStatusUtility.GetCapacityLevel(
                    pawn,
                    "Metabolism"
                )
            );

            float severity = OrganStatusUtility.Max(liverSeverity, capacitySeverity);
            if (severity < CapacityDeathMinimumFailureSeverity) {
                severity = CapacityDeathMinimumFailureSeverity;
            }

            Hediff existing = EnsureHediff(pawn, liverDef, severity);
            if (existing != null && existing.Severity < severity) {
                existing.Severity = severity;
            }
        }

        /// <summary>
        /// Adds the CardiacArrest hediff, looked up by name without logging an error, to the heart
        /// part. It does nothing when that def is not loaded, when the pawn already has it, or when
        /// no existing heart part is found, so it does not stack a second instance or reset
        /// severity.
        /// </summary>
        private static void EnsureMoreInjuriesCardiacArrest(Pawn pawn) {
            HediffDef cardiacArrestDef = DefDatabase<HediffDef>.GetNamedSilentFail("CardiacArrest");
            if (cardiacArrestDef == null) {
                return;
            }

            if (pawn.health.hediffSet.HasHediff(cardiacArrestDef)) {
                return;
            }

            HeartStatus heartStatus = OrganStatusUtility.GetHeartStatus(pawn);
            if (heartStatus.MissingOrDestroyed || heartStatus.Part == null) {
                return;
            }

            // Drop directly into real cardiac arrest on the heart part.
            Hediff hediff = HediffMaker.MakeHediff(cardiacArrestDef, pawn, heartStatus.Part);
            // New instances start at 0.01 severity, with the heart part passed to both MakeHediff
            // and AddHediff.
            hediff.Severity = 0.01f;
            pawn.health.AddHediff(hediff, heartStatus.Part);
        }
    }
}
