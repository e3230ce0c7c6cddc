/*
 * Holds the rules for external organ support layered on top of a life-support hediff. A pawn
 * counts as on life support only when it has the hediff def named by LifeSupportHediffDefName.
 * Support hediffs carry HediffCompProperties_ExternalOrganSupport comps that say which capacities
 * they cover, and that coverage counts only while life support is present. Covered capacities are
 * raised to at least SubstitutionEfficiency, and StabilizeSupportedSystems removes the failure
 * hediffs of covered systems. Installing, removing and dislodging support all work through a
 * single trauma hediff whose severity builds up over repeated dislodgements and is cleared on
 * install.
 */
using System.Collections.Generic;
using MIFB.Defs;
using MIFB.Health;
using MIFB.Recipes;
using RimWorld;
using Verse;

namespace MIFB.Utilities
{
    public static class LifeSupportBridgeUtility
    {
        /// <summary>
        /// Floor that supported capacities are raised to; levels already above it pass through
        /// unchanged.
        /// </summary>
        public const float SubstitutionEfficiency = 0.6f;

        private const string LifeSupportHediffDefName = "QE_LifeSupport";
        private const string DislodgementTraumaHediffDefName = "MIFB_SupportLineDislodgement";

        /// <summary>
        /// False for a null pawn or when the life-support def isn't loaded, so every active-support
        /// check built on this also reads false then.
        /// </summary>
        public static bool IsOnLifeSupport(Pawn pawn)
        {
            if (pawn?.health?.hediffSet == null)
            {
                return false;
            }

            HediffDef defaultLifeSupportDef = DefDatabase<HediffDef>.GetNamedSilentFail(LifeSupportHediffDefName);
            return defaultLifeSupportDef != null && pawn.health.hediffSet.HasHediff(defaultLifeSupportDef);
        }

        /// <summary>
        /// Null when the recipe has no extension, the name is empty, or no hediff def has that
        /// name; both surgeries treat null as unusable.
        /// </summary>
        public static HediffDef GetSupportDefForRecipe(RecipeDef recipe)
        {
            ExternalOrganSupportRecipeExtension ext = recipe?.GetModExtension<ExternalOrganSupportRecipeExtension>();
            if (ext == null || string.IsNullOrEmpty(ext.supportHediffDefName))
            {
                return null;
            }

            return DefDatabase<HediffDef>.GetNamedSilentFail(ext.supportHediffDefName);
        }

        /// <summary>
        /// BloodFiltration and Metabolism are matched by def name, so they give false when those
        /// capacity defs are not loaded.
        /// </summary>
        public static bool IsLifeSupportedCapacity(PawnCapacityDef capacity)
        {
            return capacity == PawnCapacityDefOf.Breathing
                || capacity == PawnCapacityDefOf.BloodPumping
                || OrganStatusUtility.CapacityNamed(capacity, "BloodFiltration")
                || OrganStatusUtility.CapacityNamed(capacity, "Metabolism");
        }

        /// <summary>
        /// Needs both life support and a hediff covering the capacity; a support hediff without
        /// life support grants nothing.
        /// </summary>
        public static bool HasActiveSupportForCapacity(Pawn pawn, PawnCapacityDef capacity)
        {
            if (!IsOnLifeSupport(pawn))
            {
                return false;
            }

            return HasSupportForCapacity(pawn, capacity);
        }

        public static bool HasActiveSupportForCapacity(Pawn pawn, string capacityDefName)
        {
            PawnCapacityDef capacity = DefDatabase<PawnCapacityDef>.GetNamedSilentFail(capacityDefName);
            return capacity != null && HasActiveSupportForCapacity(pawn, capacity);
        }

        /// <summary>
        /// Stops at the first hediff with a matching support comp; unlike
        /// HasActiveSupportForCapacity it ignores whether life support is present.
        /// </summary>
        public static bool HasSupportForCapacity(Pawn pawn, PawnCapacityDef capacity)
        {
            if (pawn?.health?.hediffSet == null)
            {
                return false;
            }

            List<Hediff> hediffs = pawn.health.hediffSet.hediffs;
            for (int i = 0; i < hediffs.Count; i++)
            {
                if (HediffSupportsCapacity(hediffs[i], capacity))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only HediffWithComps can qualify; each comp's props are tested and the props object
        /// decides coverage.
        /// </summary>
        public static bool HediffSupportsCapacity(Hediff hediff, PawnCapacityDef capacity)
        {
            if (!(hediff is HediffWithComps hediffWithComps) || hediffWithComps.comps == null)
            {
                return false;
            }

            for (int j = 0; j < hediffWithComps.comps.Count; j++)
            {
                if (hediffWithComps.comps[j].props is HediffCompProperties_ExternalOrganSupport supportProps
                    && supportProps.SupportsCapacity(capacity))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Example: 0.2 becomes 0.6, 0 becomes 0.6, 0.85 stays 0.85.
        /// </summary>
        public static float SubstituteCapacity(float actualCapacityLevel)
        {
            return actualCapacityLevel < SubstitutionEfficiency ? SubstitutionEfficiency : actualCapacityLevel;
        }

        /// <summary>
        /// Reads the raw level, or fallback when the pawn or its capacities are null, and lifts it
        /// to the floor only under active support.
        /// </summary>
        public static float GetEffectiveCapacityLevel(Pawn pawn, PawnCapacityDef capacity, float fallback = 1f)
        {
            float actual = OrganStatusUtility.GetCapacityLevel(pawn, capacity, fallback);
            return HasActiveSupportForCapacity(pawn, capacity) ? SubstituteCapacity(actual) : actual;
        }

        /// <summary>
        /// An unknown capacity name returns fallback without looking at the pawn.
        /// </summary>
        public static float GetEffectiveCapacityLevel(Pawn pawn, string defName, float fallback = 1f)
        {
            PawnCapacityDef capacity = DefDatabase<PawnCapacityDef>.GetNamedSilentFail(defName);
            return capacity == null ? fallback : GetEffectiveCapacityLevel(pawn, capacity, fallback);
        }

        /// <summary>
        /// Since support lifts the level to at least 0.6, this can be true only for an unsupported
        /// capacity at or below 0.001.
        /// </summary>
        public static bool EffectiveCapacityCriticallyLow(Pawn pawn, PawnCapacityDef capacity)
        {
            return GetEffectiveCapacityLevel(pawn, capacity) <= 0.001f;
        }

        public static bool EffectiveCapacityCriticallyLow(Pawn pawn, string defName)
        {
            return GetEffectiveCapacityLevel(pawn, defName) <= 0.001f;
        }

        /// <summary>
        /// Adds the support at severity 1 unless it is already present, then clears dislodgement
        /// trauma and removes failure hediffs that are now covered, even if the support already
        /// existed; a dead pawn is left untouched.
        /// </summary>
        public static void InstallSupport(Pawn pawn, HediffDef supportDef)
        {
            if (pawn?.health?.hediffSet == null || pawn.Dead)
            {
                return;
            }

            if (!pawn.health.hediffSet.HasHediff(supportDef))
            {
                Hediff support = HediffMaker.MakeHediff(supportDef, pawn);
                support.Severity = 1f;
                pawn.health.AddHediff(support);
            }

            RemoveDislodgementTrauma(pawn);
            StabilizeSupportedSystems(pawn);
        }

        /// <summary>
        /// Removes only the first hediff of the def; no trauma is added and no stabilization
        /// follows.
        /// </summary>
        public static void RemoveSupportWithoutTrauma(Pawn pawn, HediffDef supportDef)
        {
            if (pawn?.health?.hediffSet == null)
            {
                return;
            }

            Hediff support = pawn.health.hediffSet.GetFirstHediffOfDef(supportDef);
            if (support != null)
            {
                pawn.health.RemoveHediff(support);
            }
        }

        /// <summary>
        /// Trauma severity comes from the support hediff's own comp, or 0.25 without one; trauma is
        /// added before the support is removed.
        /// </summary>
        public static void HandleSupportDislodgement(Pawn pawn, Hediff supportHediff)
        {
            float severity = GetDislodgementSeverity(supportHediff);
            AddSupportDislodgementTrauma(pawn, severity);

            if (pawn.health?.hediffSet != null && !pawn.Dead)
            {
                pawn.health.RemoveHediff(supportHediff);
            }
        }

        /// <summary>
        /// The caller sets the severity, as the removal surgery does with 0.2.
        /// </summary>
        public static void HandleSupportDislodgement(Pawn pawn, HediffDef supportDef, float severity)
        {
            AddSupportDislodgementTrauma(pawn, severity);
            RemoveSupportWithoutTrauma(pawn, supportDef);
        }

        /// <summary>
        /// Stacks onto the first existing trauma hediff instead of adding another: 0.7 plus 0.5
        /// clamps to 1. A missing trauma def makes the call do nothing.
        /// </summary>
        public static void AddSupportDislodgementTrauma(Pawn pawn, float severity)
        {
            if (pawn?.health?.hediffSet == null || pawn.Dead)
            {
                return;
            }

            HediffDef traumaDef = DefDatabase<HediffDef>.GetNamedSilentFail(DislodgementTraumaHediffDefName);
            if (traumaDef == null)
            {
                return;
            }

            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(traumaDef);
            if (existing != null)
            {
                existing.Severity = Clamp01(existing.Severity + severity);
                return;
            }

            Hediff trauma = HediffMaker.MakeHediff(traumaDef, pawn);
            trauma.Severity = Clamp01(severity);
            pawn.health.AddHediff(trauma);
        }

        public static void StabilizePawn(Pawn pawn)
        {
            StabilizeSupportedSystems(pawn);
        }

        /// <summary>
        /// Computes the four support flags once, gathers matching failure hediffs in a first pass
        /// and removes them in a second, because RemoveHediff changes the hediffs list being
        /// iterated.
        /// </summary>
        public static void StabilizeSupportedSystems(Pawn pawn)
        {
            if (pawn?.health?.hediffSet == null || pawn.Dead || !IsOnLifeSupport(pawn))
            {
                return;
            }

            HediffDef missingHeartArrest = MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest;
            HediffDef traumaticHeartArrest = MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest;
            HediffDef respiratoryFailure = MIFB_HediffDefOf.MIFB_RespiratoryFailure;
            HediffDef renalFailure = MIFB_HediffDefOf.MIFB_AcuteRenalFailure;
            HediffDef uremia = MIFB_HediffDefOf.MIFB_Uremia;
            HediffDef liverFailure = MIFB_HediffDefOf.MIFB_AcuteLiverFailure;
            HediffDef hepaticEncephalopathy = MIFB_HediffDefOf.MIFB_HepaticEncephalopathy;
            bool heartSupported = HasActiveSupportForCapacity(pawn, PawnCapacityDefOf.BloodPumping);
            bool breathingSupported = HasActiveSupportForCapacity(pawn, PawnCapacityDefOf.Breathing);
            bool filtrationSupported = HasActiveSupportForCapacity(pawn, "BloodFiltration");
            bool metabolismSupported = HasActiveSupportForCapacity(pawn, "Metabolism");

            List<Hediff> cleanup = new List<Hediff>();
            List<Hediff> hediffs = pawn.health.hediffSet.hediffs;
            for (int i = 0; i < hediffs.Count; i++)
            {
                Hediff hediff = hediffs[i];
                HediffDef def = hediff?.def;
                // Hediffs without a def are skipped, and the branches are exclusive, so each
                // hediff is queued at most once.
                if (def == null)
                {
                }
                else if (heartSupported && (def == missingHeartArrest || (traumaticHeartArrest != null && def == traumaticHeartArrest)))
                {
                    cleanup.Add(hediff);
                }
                else if (breathingSupported && respiratoryFailure != null && def == respiratoryFailure)
                {
                    cleanup.Add(hediff);
                }
                else if (filtrationSupported && (def == renalFailure || (uremia != null && def == uremia)))
                {
                    cleanup.Add(hediff);
                }
                else if (metabolismSupported && ((liverFailure != null && def == liverFailure) || (hepaticEncephalopathy != null && def == hepaticEncephalopathy)))
                {
                    cleanup.Add(hediff);
                }
            }

            for (int rem = 0; rem < cleanup.Count; rem++)
            {
                // Each removal is checked again: it stops once the pawn is dead and skips hediffs
                // no longer attached to this pawn.
                if (!pawn.Dead && cleanup[rem].pawn == pawn)
                {
                    pawn.health.RemoveHediff(cleanup[rem]);
                }
            }
        }

        /// <summary>
        /// Removes only the first trauma hediff; an absent def or hediff leaves the pawn unchanged.
        /// </summary>
        public static void RemoveDislodgementTrauma(Pawn pawn)
        {
            if (pawn?.health?.hediffSet == null)
            {
                return;
            }

            HediffDef traumaDef = DefDatabase<HediffDef>.GetNamedSilentFail(DislodgementTraumaHediffDefName);
            if (traumaDef == null)
            {
                return;
            }

            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(traumaDef);
            if (existing != null)
            {
                pawn.health.RemoveHediff(existing);
            }
        }

        /// <summary>
        /// Takes dislodgementTraumaSeverity from the first ExternalOrganSupport comp, or 0.25 when
        /// there is none.
        /// </summary>
        private static float GetDislodgementSeverity(Hediff supportHediff)
        {
            if (supportHediff is HediffWithComps hediffWithComps && hediffWithComps.comps != null)
            {
                for (int i = 0; i < hediffWithComps.comps.Count; i++)
                {
                    if (hediffWithComps.comps[i].props is HediffCompProperties_ExternalOrganSupport supportProps)
                    {
                        return supportProps.dislodgementTraumaSeverity;
                    }
                }
            }

            return 0.25f;
        }

        /// <summary>
        /// Keeps trauma severity within 0 to 1.
        /// </summary>
        private static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }

            if (value > 1f)
            {
                return 1f;
            }

            return value;
        }
    }
}
