using System.Collections.Generic;
using System.Linq;
using BelriRen;
using RimWorld;
using UnityEngine;
using Verse;

namespace BelriRenExpansion.BelriRen;

/// <summary>
/// Finds the ingredients of a recipe the table's map lacks, and draws the slash over their icons.
/// </summary>
internal static class MissingIngredientIconSlashes
{
    private static readonly Color SlashColor = new Color32(0xE0, 0x40, 0x40, 0xFF);

    /// <summary>
    /// An ingredient is missing when no def it may be made of (the chosen material, within the
    /// bill's filter) lies on the map in the needed count. False when the option is off, there is
    /// no map, or nothing is missing.
    /// </summary>
    public static bool TryGetMissingIngredients(RecipeDef recipe, Building_WorkTable workTable, Precept_ThingStyle style, ThingDef material, Bill bill, bool isPreview, out HashSet<IngredientCount> missing)
    {
        missing = null;
        Map map = workTable?.Map ?? Find.CurrentMap;
        if (!(BelriRenExpansionMod.Settings?.ShowMissingIngredientSlashes ?? true) || recipe == null || map == null)
        {
            return false;
        }

        missing = new HashSet<IngredientCount>();
        foreach (IngredientCount ingredient in recipe.ingredients)
        {
            bool available = ingredient.filter.AllowedThingDefs
                .Where(def => ingredient.IsFixedIngredient || (material == null || def == material) && (bill?.ingredientFilter == null || bill.ingredientFilter.Allows(def)))
                .Any(def => map.listerThings.ThingsOfDef(def).Sum(t => t.stackCount) >= ingredient.CountRequiredOfFor(def, recipe, bill));
            if (!available)
            {
                missing.Add(ingredient);
            }
        }

        return missing.Count > 0;
    }

    /// <summary>
    /// One flag per preview icon of the recipe row; icon i stands for the recipe's i-th ingredient.
    /// </summary>
    public static void BuildPreviewMissingIngredientMask(RecipeDef recipe, HashSet<IngredientCount> missing, List<bool> mask)
    {
        mask.Clear();
        if (!TabBillsDrawer.SimpleIngredientCache.TryGetValue(recipe, out var icons) || icons == null)
        {
            return;
        }

        for (int i = 0; i < icons.Count; i++)
        {
            mask.Add(i < recipe.ingredients.Count && missing.Contains(recipe.ingredients[i]));
        }
    }

    public static bool IsDetailedIngredientMissing(TabBillsDrawer.IngredientBake bake, HashSet<IngredientCount> missing)
    {
        return bake.Batch.Any(entry => missing.Any(ingredient => ingredient.filter.Allows(entry.Item3)));
    }

    public static void DrawSlash(Rect rect)
    {
        Widgets.DrawLine(new Vector2(rect.xMin, rect.yMax), new Vector2(rect.xMax, rect.yMin), SlashColor, 2f);
    }
}
