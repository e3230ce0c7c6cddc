// Stand-in for the host game's apparel properties (ApparelProperties, ApparelLayerDef).
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class ApparelProperties
    {
        public List<ApparelLayerDef> layers = new List<ApparelLayerDef>();
        public List<BodyPartGroupDef> bodyPartGroups = new List<BodyPartGroupDef>();
        public DevelopmentalStage developmentalStageFilter;
        public List<string> tags;
    }

    public partial class ApparelLayerDef : Def { }
}
