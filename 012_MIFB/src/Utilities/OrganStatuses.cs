/*
 * Immutable snapshots of summed organ health built by OrganStatusUtility, with derived flags and a
 * function fraction. LungStatus and OrganFunctionStatus apply identical rules and differ only in
 * the name of the count property.
 */
using RimWorld;
using Verse;

namespace MIFB.Utilities
{
    public readonly struct LungStatus
    {
        public LungStatus(int lungCount, int missingOrDestroyedCount, float totalCurrentHealth, float totalMaxHealth)
        {
            LungCount = lungCount;
            MissingOrDestroyedCount = missingOrDestroyedCount;
            TotalCurrentHealth = totalCurrentHealth;
            TotalMaxHealth = totalMaxHealth;
        }

        public int LungCount { get; }

        public int MissingOrDestroyedCount { get; }

        public float TotalCurrentHealth { get; }

        public float TotalMaxHealth { get; }

        /// <summary>
        /// Needs both a positive count and positive summed max health, which keeps FunctionFraction
        /// from dividing by zero.
        /// </summary>
        public bool HasLungs
        {
            get
            {
                return LungCount > 0 && TotalMaxHealth > 0f;
            }
        }

        /// <summary>
        /// True when there are no lungs, every lung is counted missing or destroyed, or summed
        /// current health is at or below 0.001.
        /// </summary>
        public bool AllMissingOrDestroyed
        {
            get
            {
                return !HasLungs || MissingOrDestroyedCount >= LungCount || TotalCurrentHealth <= 0.001f;
            }
        }

        /// <summary>
        /// Current health over max health, so 9 of 30 gives 0.3; 0 when there are no lungs.
        /// </summary>
        public float FunctionFraction
        {
            get
            {
                return HasLungs ? TotalCurrentHealth / TotalMaxHealth : 0f;
            }
        }
    }

    public readonly struct OrganFunctionStatus
    {
        public OrganFunctionStatus(int organCount, int missingOrDestroyedCount, float totalCurrentHealth, float totalMaxHealth)
        {
            OrganCount = organCount;
            MissingOrDestroyedCount = missingOrDestroyedCount;
            TotalCurrentHealth = totalCurrentHealth;
            TotalMaxHealth = totalMaxHealth;
        }

        public int OrganCount { get; }

        public int MissingOrDestroyedCount { get; }

        public float TotalCurrentHealth { get; }

        public float TotalMaxHealth { get; }

        public bool HasOrgan
        {
            get
            {
                return OrganCount > 0 && TotalMaxHealth > 0f;
            }
        }

        /// <summary>
        /// Same rules as LungStatus; a status built from zeros reports HasOrgan false and a
        /// fraction of 0.
        /// </summary>
        public bool AllMissingOrDestroyed
        {
            get
            {
                return !HasOrgan || MissingOrDestroyedCount >= OrganCount || TotalCurrentHealth <= 0.001f;
            }
        }

        public float FunctionFraction
        {
            get
            {
                return HasOrgan ? TotalCurrentHealth / TotalMaxHealth : 0f;
            }
        }
    }
}
