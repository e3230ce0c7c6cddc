// Stand-in for the host game's HediffGiver: gives a hediff on a condition.
using Verse;

namespace RimWorld
{
    public partial class HediffGiver
    {
        public virtual bool OnHediffAdded(Pawn pawn, Hediff hediff) => false;
        public HediffDef hediff;
    }
}
