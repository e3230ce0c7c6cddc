// Stand-in for the host game's damage def references (DamageDefOf).
using Verse;

namespace RimWorld
{
    [DefOf]
    public static partial class DamageDefOf
    {
        public static DamageDef Flame;
        public static DamageDef Blunt;
        public static DamageDef Bomb;
        public static DamageDef Stun;
        public static DamageDef EMP;
    }
}
