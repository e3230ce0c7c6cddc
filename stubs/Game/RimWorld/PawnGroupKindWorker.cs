// Stand-in for the host game's PawnGroupKindWorker: the minimum points to make a group.
using Verse;

namespace RimWorld
{
    public partial class PawnGroupKindWorker
    {
        public virtual float MinPointsToGenerateAnything(PawnGroupMaker groupMaker, FactionDef faction = null, PawnGroupMakerParms parms = null) => 0f;
    }
}
