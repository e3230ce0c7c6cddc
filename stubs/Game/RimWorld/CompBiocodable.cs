// Stand-in for the host game's biocoding comp (CompBiocodable): whether the thing is coded to one pawn.
using Verse;

namespace RimWorld
{
    public partial class CompBiocodable : ThingComp
    {
        public bool biocoded;
        public bool Biocoded => biocoded;
        public void UnCode() => biocoded = false;
    }
}
