// Stand-in for the host game's RaidAgeRestrictionDef: an age limit on raiders.
using Verse;

namespace RimWorld
{
    public partial class RaidAgeRestrictionDef : Def { }
}
