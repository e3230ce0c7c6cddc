// Stand-in for the host game's projectile verb class (Verb_LaunchProjectile), named by VerbProperties.verbClass.
namespace Verse
{
    public partial class Verb_LaunchProjectile : Verb
    {
        public virtual ThingDef Projectile => verbProps?.defaultProjectile;
        /// <summary>Spawns the projectile at the caster and launches it at the target.</summary>
        protected override bool TryCastShot()
        {
            if (!currentTarget.IsValid || caster?.Map == null || Projectile == null) return false;
            Verse.Projectile proj = (Verse.Projectile)GenSpawn.Spawn(Projectile, caster.Position, caster.Map);
            proj.Launch(caster, caster.DrawPos, currentTarget, currentTarget, ProjectileHitFlags.IntendedTarget);
            return true;
        }
    }
}
