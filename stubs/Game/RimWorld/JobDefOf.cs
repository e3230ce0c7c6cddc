// Stand-in for the host game's job def references (JobDefOf).
using Verse;

namespace RimWorld
{
    [DefOf]
    public static partial class JobDefOf
    {
        public static JobDef Follow;
        public static JobDef FollowClose;
        public static JobDef Goto;
        public static JobDef AttackMelee;
        public static JobDef UseVerbOnThing;
        public static JobDef Steal;
        public static JobDef Rescue;
        public static JobDef Kidnap;
        public static JobDef Deconstruct;
    }
}
