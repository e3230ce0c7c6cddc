// Stand-in for the host game's recipe ingredient (IngredientCount): a filter and a count.
using System.Linq;
using UnityEngine;

namespace Verse
{
    public partial class IngredientCount
    {
        public ThingFilter filter = new ThingFilter();
        public float count = 1f;
        public bool IsFixedIngredient => filter.AllowedDefCount == 1;
        public ThingDef FixedIngredient => filter.AllowedThingDefs.FirstOrDefault();
        public float GetBaseCount() => count;
        public int CountRequiredOfFor(ThingDef thingDef, RecipeDef recipe, RimWorld.Bill bill = null) => Mathf.CeilToInt(count / recipe.IngredientValueGetter.ValuePerUnitOf(thingDef));
        public float CountFor(RecipeDef recipe) => count;
        public string SummaryFor(RecipeDef recipe) => $"{count}x {filter.Summary}";
        public override string ToString() => SummaryFor(null);
    }
}
