// Stand-in for the host game's SkillDefOf: the core skills the parts name.
using Verse;

namespace RimWorld
{
    [DefOf]
    public static partial class SkillDefOf
    {
        public static SkillDef Animals;
        public static SkillDef Artistic;
        public static SkillDef Construction;
        public static SkillDef Medicine;
        public static SkillDef Social;
        public static SkillDef Melee;
        public static SkillDef Shooting;
        public static SkillDef Crafting;
    }
}
