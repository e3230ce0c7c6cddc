// Stand-in for the host game's Projectile: a launched shot that remembers who launched it.
using UnityEngine;

namespace Verse
{
    public partial class Projectile : ThingWithComps
    {
        protected Thing launcher;
        protected LocalTargetInfo usedTarget;
        protected LocalTargetInfo intendedTarget;
        public Thing Launcher => launcher;
        public virtual void Launch(Thing launcher, LocalTargetInfo usedTarget, LocalTargetInfo intendedTarget)
        {
            this.launcher = launcher;
            this.usedTarget = usedTarget;
            this.intendedTarget = intendedTarget;
        }
        public Vector3 origin;
        public ProjectileHitFlags HitFlags;
        /// <summary>
        /// Unlike RimWorld, preventFriendlyFire, equipment and targetCoverDef are ignored, and no
        /// destination is set.
        /// </summary>
        public void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget, LocalTargetInfo intendedTarget, ProjectileHitFlags hitFlags, bool preventFriendlyFire = false, Thing equipment = null, ThingDef targetCoverDef = null)
        {
            Launch(launcher, usedTarget, intendedTarget);
            this.origin = origin;
            HitFlags = hitFlags;
        }
    }
}
