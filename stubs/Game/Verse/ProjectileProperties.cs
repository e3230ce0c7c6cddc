// Stand-in for the host game's projectile properties (ProjectileProperties, DamageDef).
namespace Verse
{
    public partial class ProjectileProperties
    {
        public float explosionRadius;
        public DamageDef damageDef;
        public int damageAmountBase = -1;
        public float armorPenetrationBase = -1f;
        public float stoppingPower = 0.5f;
        /// <summary>
        /// weapon is ignored here; RimWorld scales the amount by the weapon's damage multiplier
        /// stat.
        /// </summary>
        public int GetDamageAmount(Thing weapon, System.Text.StringBuilder explanation = null) => damageAmountBase >= 0 ? damageAmountBase : damageDef?.defaultDamage ?? 0;
        public float GetArmorPenetration(Thing weapon, System.Text.StringBuilder explanation = null) => armorPenetrationBase >= 0f ? armorPenetrationBase : GetDamageAmount(weapon) * 0.015f;
    }

    public partial class DamageDef : Def
    {
        public float buildingDamageFactor = 1f;
        public float buildingDamageFactorImpassable = 1f;
        public RimWorld.DamageArmorCategoryDef armorCategory;
        public bool harmsHealth = true;
        public int defaultDamage = -1;
    }
}
