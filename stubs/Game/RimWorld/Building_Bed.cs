// Stand-in for the host game's beds (Building_Bed).
using Verse;

namespace RimWorld
{
    public partial class Building_Bed : Building { }
}
