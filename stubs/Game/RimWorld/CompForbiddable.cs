// Stand-in for the host game's forbid comp (CompForbiddable): whether the colony may use the thing.
using Verse;

namespace RimWorld
{
    public partial class CompForbiddable : ThingComp
    {
        public bool Forbidden { get; set; }
    }
}
