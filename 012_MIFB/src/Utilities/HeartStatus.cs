/*
 * Immutable snapshot of the heart part and its health, with derived checks. IsFullHealth allows
 * 0.001 of slack, and HealthFraction gives 0 for a missing heart or a non-positive maximum;
 * otherwise 7 of 10 health gives 0.7.
 */
using Verse;

namespace MIFB.Utilities {
    public readonly struct HeartStatus {
        public HeartStatus(BodyPartRecord part, float currentHealth, float maxHealth, bool missingOrDestroyed) {
            Part = part;
            CurrentHealth = currentHealth;
            MaxHealth = maxHealth;
            MissingOrDestroyed = missingOrDestroyed;
        }

        public BodyPartRecord Part { get; }

        public float CurrentHealth { get; }

        public float MaxHealth { get; }

        public bool MissingOrDestroyed { get; }

        public bool Exists => Part != null && !MissingOrDestroyed;

        public bool IsFullHealth => Exists && CurrentHealth >= MaxHealth - 0.001f;

        public float HealthFraction {
            get {
                if (!Exists || MaxHealth <= 0f) {
                    return 0f;
                }

                return CurrentHealth / MaxHealth;
            }
        }
    }
}
