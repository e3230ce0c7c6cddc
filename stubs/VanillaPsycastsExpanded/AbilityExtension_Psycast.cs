// Stand-in for the psycasts mod's psycast extension (VanillaPsycastsExpanded.AbilityExtension_Psycast): the heat and psyfocus a cast costs.
using Verse;

namespace VanillaPsycastsExpanded
{
    public partial class AbilityExtension_Psycast : DefModExtension
    {
        public float entropyGain;
        public float psyfocusCost;
        public float GetEntropyUsedByPawn(Pawn pawn) => entropyGain;
        public float GetPsyfocusUsedByPawn(Pawn pawn) => psyfocusCost;
    }
}
