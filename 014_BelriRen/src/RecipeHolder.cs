/*
 * Pairs a display label with a recipe and an optional style, which is null when omitted.
 */
using Verse;
using RimWorld;

namespace BelriRen;

public class RecipeHolder
{
    public string label;

    public RecipeDef recipe;

    public Precept_ThingStyle style;

    public RecipeHolder(string label, RecipeDef recipe, Precept_ThingStyle style = null)
    {
        this.label = label;
        this.recipe = recipe;
        this.style = style;
    }
}
