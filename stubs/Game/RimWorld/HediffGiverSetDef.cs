// Stand-in for the host game's HediffGiverSetDef: a race's set of hediff givers.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class HediffGiverSetDef : Def
    {
        public List<HediffGiver> hediffGivers = new List<HediffGiver>();
    }
}
