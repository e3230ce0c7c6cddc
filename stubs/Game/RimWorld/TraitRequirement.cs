// Stand-in for the host game's TraitRequirement: a trait with an optional degree.
using Verse;

namespace RimWorld
{
    public partial class TraitRequirement
    {
        public TraitDef def;
        public int? degree;
    }
}
