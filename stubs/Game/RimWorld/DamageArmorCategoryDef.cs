// Stand-in for the host game's DamageArmorCategoryDef: the armor category of a damage.
using Verse;

namespace RimWorld
{
    public partial class DamageArmorCategoryDef : Def { }
}
