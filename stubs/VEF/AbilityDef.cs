// Stand-in for the framework mod's ability def (VEF.Abilities.AbilityDef): its mod extensions carry the psycast costs.
using Verse;

namespace VEF.Abilities
{
    public partial class AbilityDef : Def { }
}
