// Stand-in for the host game's projectile hit flags (ProjectileHitFlags): what a launched projectile may hit.
using System;

namespace Verse
{
    [Flags]
    public enum ProjectileHitFlags { None = 0, IntendedTarget = 1, NonTargetPawns = 2, NonTargetWorld = 4, All = -1 }
}
