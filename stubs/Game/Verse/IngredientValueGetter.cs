// Stand-in for the host game's ingredient value getters (IngredientValueGetter, IngredientValueGetter_Volume): one unit per item.
namespace Verse
{
    public abstract partial class IngredientValueGetter
    {
        public abstract float ValuePerUnitOf(ThingDef t);
        public abstract string BillRequirementsDescription(RecipeDef r, IngredientCount ing);
    }

    public partial class IngredientValueGetter_Volume : IngredientValueGetter
    {
        public override float ValuePerUnitOf(ThingDef t) => 1f;
        public override string BillRequirementsDescription(RecipeDef r, IngredientCount ing) => $"{ing.GetBaseCount()}x {ing.filter.Summary}";
    }
}
