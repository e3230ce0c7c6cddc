// Stand-in for the host game's persona weapon comp (CompBladelinkWeapon).
using Verse;

namespace RimWorld
{
    public partial class CompBladelinkWeapon : ThingComp { }
}
