// Stand-in for the VEF framework's shield helper (VEF.Apparels.ShieldUtility): which ranged weapons can be used with a shield.
using Verse;

namespace VEF.Apparels
{
    public static class ShieldUtility
    {
        /// <summary>One-handed ranged weapons: those firing single shots.</summary>
        public static bool UsableWithShields(ThingDef def) => def.IsRangedWeapon && def.Verbs.TrueForAll(v => v.burstShotCount <= 1);
    }
}
