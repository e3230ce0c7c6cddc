// Stand-in for the host game's door (Building_Door): open or closed.
using Verse;

namespace RimWorld
{
    public partial class Building_Door : Building
    {
        public bool Open { get; set; }
    }
}
