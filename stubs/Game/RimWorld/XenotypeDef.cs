// Stand-in for the host game's XenotypeDef: a kind of xenotype.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class XenotypeDef : Def
    {
        public List<GeneDef> AllGenes => genes;
        public List<GeneDef> genes = new List<GeneDef>();
    }
}
