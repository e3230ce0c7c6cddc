// Stand-in for the host game's Building_Trap: a trap building.
using Verse;

namespace RimWorld
{
    public partial class Building_Trap : Building { }
}
