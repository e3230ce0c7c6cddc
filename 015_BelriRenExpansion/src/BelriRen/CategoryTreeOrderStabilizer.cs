/*
 * Sorts recipe lists in the category recipe list mode into an order saved from an earlier list.
 * CaptureIfNeeded records a key for each recipe holder: the chain of categories from the topmost
 * ancestor down to its product's deepest category, plus the holder's position in the list. Apply
 * then sorts later lists by those saved keys. MarkForRecapture drops the keys, and Apply does
 * nothing until CaptureIfNeeded has run again. All state is static and shared by these methods,
 * and nothing happens unless the recipe list mode setting equals the category mode value.
 */
using HarmonyLib;
using BelriRen;
using System;
using System.Collections.Generic;
using Verse;

namespace BelriRenExpansion.BelriRen
{
    internal static class CategoryTreeOrderStabilizer
    {
        private const int CategoryRecipeListMode = 2;

        /// <summary>
        /// Each category gets a number in the order it is first met while capturing, so categories
        /// compare by first appearance, not by name.
        /// </summary>
        private static readonly Dictionary<ThingCategoryDef, int> CategoryOrders = new Dictionary<ThingCategoryDef, int>();
        /// <summary>
        /// Holds the saved sort key for each recipe holder object, and holders not in it get
        /// RecipeOrderKey.Unordered.
        /// </summary>
        private static readonly Dictionary<object, RecipeOrderKey> RecipeOrders = new Dictionary<object, RecipeOrderKey>();
        private static bool needsCapture = true;
        private static bool hasCapture;

        public static void MarkForRecapture()
        {
            needsCapture = true;
            hasCapture = false;
            CategoryOrders.Clear();
            RecipeOrders.Clear();
        }

        public static void CaptureIfNeeded(List<RecipeHolder> recipeList)
        {
            if (!IsCategoryMode || !needsCapture || recipeList == null)
            {
                return;
            }

            CategoryOrders.Clear();
            RecipeOrders.Clear();

            for (int i = 0; i < recipeList.Count; i++)
            {
                RecipeHolder recipeHolder = recipeList[i];
                if (recipeHolder == null)
                {
                    continue;
                }

                // Categories along each recipe's path are numbered as they are first seen, so the
                // list order at capture time decides category order.
                RecipeOrders[recipeHolder] = new RecipeOrderKey(GetCategoryPathOrders(recipeHolder.recipe), i);
            }

            hasCapture = true;
            needsCapture = false;
        }

        public static void Apply(ref List<RecipeHolder> recipeList)
        {
            if (!IsCategoryMode || !hasCapture || recipeList == null || recipeList.Count <= 1)
            {
                return;
            }

            recipeList.Sort(CompareRecipeHolders);
        }

        private static bool IsCategoryMode => global::BelriRen.Settings.RecipeListMode == CategoryRecipeListMode;

        private static int CompareRecipeHolders(RecipeHolder left, RecipeHolder right)
        {
            RecipeOrderKey leftKey = GetOrderKey(left);
            RecipeOrderKey rightKey = GetOrderKey(right);

            int pathOrder = leftKey.ComparePath(rightKey);
            // The category path decides first, and then the index at capture time, which keeps
            // recipes sharing a path in their captured order.
            return (pathOrder != 0) ? pathOrder : leftKey.RecipeIndex.CompareTo(rightKey.RecipeIndex);
        }

        private static RecipeOrderKey GetOrderKey(RecipeHolder recipeHolder)
        {
            return (recipeHolder != null && RecipeOrders.TryGetValue(recipeHolder, out RecipeOrderKey recipeOrderKey))
                ? recipeOrderKey
                : RecipeOrderKey.Unordered;
        }

        private static int[] GetCategoryPathOrders(RecipeDef recipe)
        {
            ThingCategoryDef category = GetDeepestProductCategory(recipe);
            if (category == null)
            {
                return Array.Empty<int>();
            }

            List<ThingCategoryDef> path = new List<ThingCategoryDef>();
            // Walks up through parents and then reverses, so the path runs from the topmost
            // ancestor down to the category.
            for (ThingCategoryDef current = category; current != null; current = current.parent)
            {
                path.Add(current);
            }

            path.Reverse();

            int[] orders = new int[path.Count];
            for (int i = 0; i < path.Count; i++)
            {
                orders[i] = GetOrAddCategoryOrder(path[i]);
            }

            return orders;
        }

        private static ThingCategoryDef GetDeepestProductCategory(RecipeDef recipe)
        {
            ThingDef product = recipe?.products?.Count > 0 ? recipe.products[0].thingDef : null;
            if (product?.thingCategories == null || product.thingCategories.Count == 0)
            {
                return null;
            }

            ThingCategoryDef result = null;
            int deepest = -1;

            for (int i = 0; i < product.thingCategories.Count; i++)
            {
                ThingCategoryDef category = product.thingCategories[i];
                // Only a strictly deeper category replaces the current one, so among equally deep
                // categories the first one listed wins.
                int depth = GetCategoryDepth(category);
                if (depth > deepest)
                {
                    result = category;
                    deepest = depth;
                }
            }

            return result;
        }

        private static int GetCategoryDepth(ThingCategoryDef category)
        {
            // Counts parents that themselves have a parent. For a chain C to B to R where R has no
            // parent, C has depth 1, and B and R have depth 0.
            int depth = 0;
            for (ThingCategoryDef current = category; current?.parent?.parent != null; current = current.parent)
            {
                depth++;
            }

            return depth;
        }

        private static int GetOrAddCategoryOrder(ThingCategoryDef category)
        {
            if (CategoryOrders.TryGetValue(category, out int order))
            {
                return order;
            }

            order = CategoryOrders.Count;
            CategoryOrders.Add(category, order);
            return order;
        }

        private readonly struct RecipeOrderKey
        {
            /// <summary>
            /// An empty path sorts before any non-empty path in ComparePath, and the maximal index
            /// puts an unknown holder after captured holders that also have empty paths.
            /// </summary>
            public static readonly RecipeOrderKey Unordered = new RecipeOrderKey(Array.Empty<int>(), int.MaxValue);

            private readonly int[] categoryPathOrders;

            public RecipeOrderKey(int[] categoryPathOrders, int recipeIndex)
            {
                this.categoryPathOrders = categoryPathOrders ?? Array.Empty<int>();
                RecipeIndex = recipeIndex;
            }

            public int RecipeIndex { get; }

            public int ComparePath(RecipeOrderKey other)
            {
                // Compares the paths position by position, and when one path is a prefix of the
                // other, the shorter comes first. For example, [0,1] sorts before [0,1,3], and
                // [0,2] sorts after it.
                int commonLength = Math.Min(categoryPathOrders.Length, other.categoryPathOrders.Length);
                for (int i = 0; i < commonLength; i++)
                {
                    int order = categoryPathOrders[i].CompareTo(other.categoryPathOrders[i]);
                    if (order != 0)
                    {
                        return order;
                    }
                }

                return categoryPathOrders.Length.CompareTo(other.categoryPathOrders.Length);
            }
        }
    }
}
