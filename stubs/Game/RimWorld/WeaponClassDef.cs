// Stand-in for the host game's weapon classes (WeaponClassDef).
using Verse;

namespace RimWorld
{
    public partial class WeaponClassDef : Def { }
}
