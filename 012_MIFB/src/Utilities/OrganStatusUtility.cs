/*
 * Reads organ and capacity state from a pawn's body and hediffs. Heart status picks the single
 * healthiest blood-pumping part, while lungs, kidneys and liver sum health over every part of that
 * BodyPartDef and count missing or near-zero parts as destroyed. Function fractions are checked
 * against paired trigger and recovery thresholds, and a fraction between the two satisfies neither
 * check. The severity helpers map a fraction onto 0 to 1, using the recovery threshold as the zero
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace MIFB.Utilities
{
	public static class OrganStatusUtility
	{
		public const float DefaultSevereHeartDamageThreshold = 0.25f;

		public const float RespiratoryFailureTriggerThreshold = 0.25f;

		public const float RespiratoryFailureRecoveryThreshold = 0.5f;

		public const float RenalFailureTriggerThreshold = 0.25f;

		public const float RenalFailureRecoveryThreshold = 0.5f;

		public const float LiverFailureTriggerThreshold = 0.25f;

		public const float LiverFailureRecoveryThreshold = 0.6f;

		/// <summary>
		/// Level at or below which a capacity or part counts as lost; the checks below compare
		/// against the same 0.001 value.
		/// </summary>
		public const float RequiredCapacityDeathThreshold = 0.001f;

		/// <summary>
		/// Reports missingOrDestroyed with no part when the pawn, its health or its body is null,
		/// or when the body has no pumping part. Otherwise the present part with the best
		/// health-to-max ratio above 0.001 wins. If no part qualifies, the first pumping part is
		/// reported as destroyed with zero health.
		/// </summary>
		public static HeartStatus GetHeartStatus(Pawn pawn)
		{
			if (((pawn != null) ? pawn.health?.hediffSet : null) == null || pawn.RaceProps?.body == null)
			{
				return new HeartStatus(null, 0f, 0f, missingOrDestroyed: true);
			}
			List<BodyPartRecord> heartSourceParts = Enumerable.ToList<BodyPartRecord>(Enumerable.Where<BodyPartRecord>(pawn.RaceProps.body.AllParts, IsBloodPumpingSourcePart));
			if (heartSourceParts.Count == 0)
			{
				return new HeartStatus(null, 0f, 0f, missingOrDestroyed: true);
			}
			List<BodyPartRecord> notMissingParts = Enumerable.ToList<BodyPartRecord>(pawn.health.hediffSet.GetNotMissingParts(BodyPartHeight.Undefined, BodyPartDepth.Undefined, null, null));
			BodyPartRecord bestIntegrityHeartPart = null;
			float bestIntegrityCurrentHealth = 0f;
			float bestIntegrityMaxHealth = 0f;
			for (int i = 0; i < heartSourceParts.Count; i++)
			{
				BodyPartRecord heartPart = heartSourceParts[i];
				float maxHealth = GetMaxHealth(heartPart, pawn);
				// Missing parts are skipped, so a body with one missing and one healthy heart
				// reports the healthy one.
				if (!Enumerable.Any<BodyPartRecord>(notMissingParts, (BodyPartRecord existingPart) => existingPart == heartPart))
				{
					continue;
				}
				float partHealth = pawn.health.hediffSet.GetPartHealth(heartPart);
				// Example: hearts at 10/20 and 15/20 give ratios 0.5 and 0.75, so the second
				// replaces the first; on a tie the earlier part stays.
				if (!(partHealth <= 0.001f) && (bestIntegrityHeartPart == null || partHealth / maxHealth > bestIntegrityCurrentHealth / bestIntegrityMaxHealth))
				{
					bestIntegrityHeartPart = heartPart;
					bestIntegrityCurrentHealth = partHealth;
					bestIntegrityMaxHealth = maxHealth;
				}
			}
			if (bestIntegrityHeartPart != null)
			{
				return new HeartStatus(bestIntegrityHeartPart, bestIntegrityCurrentHealth, bestIntegrityMaxHealth, missingOrDestroyed: false);
			}
			BodyPartRecord firstHeartPart = heartSourceParts[0];
			return new HeartStatus(firstHeartPart, 0f, GetMaxHealth(firstHeartPart, pawn), missingOrDestroyed: true);
		}

		/// <summary>
		/// Lung values are copied into a LungStatus, which has the same fields and rules as
		/// OrganFunctionStatus.
		/// </summary>
		public static LungStatus GetLungStatus(Pawn pawn)
		{
			OrganFunctionStatus organStatus = GetOrganFunctionStatus(pawn, "Lung");
			return new LungStatus(organStatus.OrganCount, organStatus.MissingOrDestroyedCount, organStatus.TotalCurrentHealth, organStatus.TotalMaxHealth);
		}

		public static OrganFunctionStatus GetKidneyStatus(Pawn pawn)
		{
			return GetOrganFunctionStatus(pawn, "Kidney");
		}

		public static OrganFunctionStatus GetLiverStatus(Pawn pawn)
		{
			return GetOrganFunctionStatus(pawn, "Liver");
		}

		/// <summary>
		/// Matches parts by exact BodyPartDef; an unknown name or a body with no such parts gives a
		/// zero status whose FunctionFraction is 0.
		/// </summary>
		public static OrganFunctionStatus GetOrganFunctionStatus(Pawn pawn, string bodyPartDefName)
		{
			if (((pawn != null) ? pawn.health?.hediffSet : null) == null || pawn.RaceProps?.body == null)
			{
				return new OrganFunctionStatus(0, 0, 0f, 0f);
			}
			BodyPartDef organDef = DefDatabase<BodyPartDef>.GetNamedSilentFail(bodyPartDefName);
			if (organDef == null)
			{
				return new OrganFunctionStatus(0, 0, 0f, 0f);
			}
			List<BodyPartRecord> organParts = Enumerable.ToList<BodyPartRecord>(Enumerable.Where<BodyPartRecord>(pawn.RaceProps.body.AllParts, (BodyPartRecord part) => part.def == organDef));
			if (organParts.Count == 0)
			{
				return new OrganFunctionStatus(0, 0, 0f, 0f);
			}
			List<BodyPartRecord> notMissingParts = Enumerable.ToList<BodyPartRecord>(pawn.health.hediffSet.GetNotMissingParts(BodyPartHeight.Undefined, BodyPartDepth.Undefined, null, null));
			float totalMaxHealth = 0f;
			float totalCurrentHealth = 0f;
			int missingOrDestroyedCount = 0;
			for (int i = 0; i < organParts.Count; i++)
			{
				BodyPartRecord organ = organParts[i];
				float maxHealth = GetMaxHealth(organ, pawn);
				// Max health is summed over every part, missing ones included, so a lost organ
				// lowers the fraction. Example: two kidneys of max 15, one missing and one at 9,
				// give 9/30 = 0.3.
				totalMaxHealth += maxHealth;
				if (!Enumerable.Any<BodyPartRecord>(notMissingParts, (BodyPartRecord part) => part == organ))
				{
					missingOrDestroyedCount++;
					continue;
				}
				float partHealth = pawn.health.hediffSet.GetPartHealth(organ);
				// A present part at near-zero health counts as destroyed and adds nothing to
				// current health.
				if (partHealth <= 0.001f)
				{
					missingOrDestroyedCount++;
				}
				else
				{
					totalCurrentHealth += partHealth;
				}
			}
			return new OrganFunctionStatus(organParts.Count, missingOrDestroyedCount, totalCurrentHealth, totalMaxHealth);
		}

		public static bool HeartMissingOrDestroyed(Pawn pawn)
		{
			return GetHeartStatus(pawn).MissingOrDestroyed;
		}

		/// <summary>
		/// Requires the status to report Exists and not IsFullHealth before HealthFraction is
		/// compared with the threshold, which is 0.25 by default.
		/// </summary>
		public static bool HeartSeverelyDamaged(Pawn pawn, float threshold = DefaultSevereHeartDamageThreshold)
		{
			HeartStatus heartStatus = GetHeartStatus(pawn);
			return heartStatus.Exists && !heartStatus.IsFullHealth && heartStatus.HealthFraction <= threshold;
		}

		/// <summary>
		/// With no lungs FunctionFraction is 0, so this reads true.
		/// </summary>
		public static bool LungFunctionCriticallyLow(Pawn pawn)
		{
			return GetLungStatus(pawn).FunctionFraction <= RespiratoryFailureTriggerThreshold;
		}

		/// <summary>
		/// Lung fractions between 0.25 and 0.5 satisfy neither this check nor the critical one.
		/// </summary>
		public static bool LungFunctionRecovered(Pawn pawn)
		{
			return GetLungStatus(pawn).FunctionFraction >= RespiratoryFailureRecoveryThreshold;
		}

		public static bool KidneyFunctionCriticallyLow(Pawn pawn)
		{
			return GetKidneyStatus(pawn).FunctionFraction <= RenalFailureTriggerThreshold;
		}

		public static bool KidneyFunctionRecovered(Pawn pawn)
		{
			return GetKidneyStatus(pawn).FunctionFraction >= RenalFailureRecoveryThreshold;
		}

		/// <summary>
		/// Liver recovery needs 0.6, higher than the 0.5 used for lungs and kidneys.
		/// </summary>
		public static bool LiverFunctionCriticallyLow(Pawn pawn)
		{
			return GetLiverStatus(pawn).FunctionFraction <= LiverFailureTriggerThreshold;
		}

		public static bool LiverFunctionRecovered(Pawn pawn)
		{
			return GetLiverStatus(pawn).FunctionFraction >= LiverFailureRecoveryThreshold;
		}

		/// <summary>
		/// Severity is 0 at or above the recovery threshold and rises linearly to 1 at zero
		/// function. Example: a fraction of 0.25 gives (0.5 - 0.25) / 0.5 = 0.5.
		/// </summary>
		public static float RespiratoryFailureSeverityFromLungFunction(float lungFunctionFraction)
		{
			return Clamp01((RespiratoryFailureRecoveryThreshold - lungFunctionFraction) / RespiratoryFailureRecoveryThreshold);
		}

		public static float RenalFailureSeverityFromKidneyFunction(float kidneyFunctionFraction)
		{
			return Clamp01((RenalFailureRecoveryThreshold - kidneyFunctionFraction) / RenalFailureRecoveryThreshold);
		}

		/// <summary>
		/// Example: a fraction of 0.3 gives (0.6 - 0.3) / 0.6 = 0.5.
		/// </summary>
		public static float LiverFailureSeverityFromLiverFunction(float liverFunctionFraction)
		{
			return Clamp01((LiverFailureRecoveryThreshold - liverFunctionFraction) / LiverFailureRecoveryThreshold);
		}

		/// <summary>
		/// Example: capacity 0.35 gives severity 0.65, and levels above 1 clamp to 0.
		/// </summary>
		public static float FailureSeverityFromCapacityLevel(float capacityLevel)
		{
			return Clamp01(1f - capacityLevel);
		}

		/// <summary>
		/// Returns b whenever a &gt; b is false, including ties and any NaN.
		/// </summary>
		public static float Max(float a, float b)
		{
			if (!(a > b))
			{
				return b;
			}
			return a;
		}

		/// <summary>
		/// A missing pawn, capacities or def gives the fallback of 1, so these checks read false
		/// then.
		/// </summary>
		public static bool CapacityCriticallyLow(Pawn pawn, PawnCapacityDef capacity)
		{
			return GetCapacityLevel(pawn, capacity, 1f) <= 0.001f;
		}

		public static bool CapacityCriticallyLow(Pawn pawn, string defName)
		{
			return GetCapacityLevel(pawn, defName, 1f) <= 0.001f;
		}

		public static float GetCapacityLevel(Pawn pawn, PawnCapacityDef capacity, float fallback = 1f)
		{
			if (((pawn != null) ? pawn.health?.capacities : null) == null || capacity == null)
			{
				return fallback;
			}
			return pawn.health.capacities.GetLevel(capacity);
		}

		public static float GetCapacityLevel(Pawn pawn, string defName, float fallback = 1f)
		{
			PawnCapacityDef capacity = DefDatabase<PawnCapacityDef>.GetNamedSilentFail(defName);
			if (capacity == null)
			{
				return fallback;
			}
			return GetCapacityLevel(pawn, capacity, fallback);
		}

		/// <summary>
		/// A brain that is not found, is listed as missing, or has near-zero health counts as
		/// destroyed.
		/// </summary>
		public static bool BrainMissingOrDestroyed(Pawn pawn)
		{
			BodyPartRecord brainPart = pawn.health.hediffSet.GetBrain();
			if (brainPart == null)
			{
				return true;
			}
			if (!Enumerable.Any<BodyPartRecord>(pawn.health.hediffSet.GetNotMissingParts(BodyPartHeight.Undefined, BodyPartDepth.Undefined, null, null), (BodyPartRecord part) => part == brainPart))
			{
				return true;
			}
			return pawn.health.hediffSet.GetPartHealth(brainPart) <= 0.001f;
		}

		/// <summary>
		/// Unlike the brain check, the core part uses part efficiency rather than raw health, with
		/// a lower 0.0001 cut-off.
		/// </summary>
		public static bool CorePartMissingOrDestroyed(Pawn pawn)
		{
			BodyPartRecord corePart = pawn.RaceProps.body.corePart;
			if (corePart == null)
			{
				return true;
			}
			if (!Enumerable.Any<BodyPartRecord>(pawn.health.hediffSet.GetNotMissingParts(BodyPartHeight.Undefined, BodyPartDepth.Undefined, null, null), (BodyPartRecord part) => part == corePart))
			{
				return true;
			}
			return PawnCapacityUtility.CalculatePartEfficiency(pawn.health.hediffSet, corePart, false, null) <= 0.0001f;
		}

		/// <summary>
		/// Looks the name up on each call and gives false when no capacity has that name.
		/// </summary>
		public static bool CapacityNamed(PawnCapacityDef capacity, string defName)
		{
			PawnCapacityDef otherCapacity = DefDatabase<PawnCapacityDef>.GetNamedSilentFail(defName);
			if (otherCapacity != null)
			{
				return capacity == otherCapacity;
			}
			return false;
		}

		/// <summary>
		/// A part counts when its def is the Heart def, is named Heart, or carries a
		/// BloodPumpingSource tag.
		/// </summary>
		private static bool IsBloodPumpingSourcePart(BodyPartRecord part)
		{
			if (((part != null) ? part.def : null) == null)
			{
				return false;
			}
			if (part.def == BodyPartDefOf.Heart)
			{
				return true;
			}
			if (part.def.defName == "Heart")
			{
				return true;
			}
			if (part.def.tags != null && Enumerable.Any<BodyPartTagDef>(part.def.tags, (BodyPartTagDef tag) => tag.defName == "BloodPumpingSource"))
			{
				return true;
			}
			return false;
		}

		private static float GetMaxHealth(BodyPartRecord part, Pawn pawn)
		{
			return part.def.GetMaxHealth(pawn);
		}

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
