// Stand-in for the host game's HediffStage: one stage of a hediff.
using System.Collections.Generic;

namespace Verse
{
    public partial class HediffStage
    {
        public List<PawnCapacityModifier> capMods = new List<PawnCapacityModifier>();
        public float minSeverity;
        public string label;
        public bool becomeVisible = true;
    }
}

namespace Verse
{
    public partial class PawnCapacityModifier
    {
        public PawnCapacityDef capacity;
        public float offset;
        public float setMax = 999f;
        public float postFactor = 1f;
    }
}
