// Stand-in for the host game's explosives (CompProperties_Explosive, Projectile_Explosive and its kinds, Verb_ShootOneUse).
using Verse;

namespace RimWorld
{
    public partial class CompProperties_Explosive : CompProperties
    {
        public float explosiveRadius = 1.9f;
    }

    public partial class Projectile_HellsphereCannon : Projectile { }
    public partial class Projectile_DoomsdayRocket : Projectile_Explosive { }
}

namespace Verse
{
    public partial class Projectile_Explosive : Projectile { }
    public partial class Verb_ShootOneUse : Verb_Shoot { }
}
