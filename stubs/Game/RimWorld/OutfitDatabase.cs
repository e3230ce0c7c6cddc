// Stand-in for the host game's apparel policies (OutfitDatabase, ApparelPolicy): a list of labelled thing filters.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class ApparelPolicy
    {
        public string label;
        public ThingFilter filter = new ThingFilter();
    }

    public partial class OutfitDatabase
    {
        private readonly List<ApparelPolicy> outfits = new List<ApparelPolicy>();
        public List<ApparelPolicy> AllOutfits => outfits;
        public ApparelPolicy MakeNewOutfit()
        {
            ApparelPolicy policy = new ApparelPolicy { label = "ApparelPolicy " + (outfits.Count + 1) };
            outfits.Add(policy);
            return policy;
        }
    }
}
