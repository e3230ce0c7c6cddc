// Stand-in for the host game's production bill that makes an unfinished thing first (Bill_ProductionWithUft).
using Verse;

namespace RimWorld
{
    public partial class Bill_ProductionWithUft : Bill_Production
    {
        public Bill_ProductionWithUft() { }
        public Bill_ProductionWithUft(RecipeDef recipe, Precept_ThingStyle precept = null) : base(recipe, precept) { }
    }
}
