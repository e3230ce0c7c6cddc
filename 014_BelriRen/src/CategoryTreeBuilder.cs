/*
 * Sorts recipes into a tree of nodes that follows the thing-category hierarchy, built lazily and
 * kept in static state. On first use, GetCategoryTree makes a root node and places each recipe.
 * For each recipe it takes the first product's deepest category, walks that category's parent
 * chain down from the root, creates any missing child nodes, and adds the recipe to the last node.
 * Recipes without products or categories go straight to the root. RefreshTree drops the tree, so
 * the next GetCategoryTree call rebuilds it from the list it is given.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace BelriRen
{
    public static class CategoryTreeBuilder
    {
        /// <summary>
        /// Builds a hierarchical category tree for recipes.
        /// </summary>
        private static CategoryTreeNode rootNode = null;
        /// <summary>
        /// Maps each placed recipe to the node that received it; emptied on every rebuild and
        /// refresh.
        /// </summary>
        private static Dictionary<RecipeHolder, CategoryTreeNode> recipeToNodeCache = new Dictionary<RecipeHolder, CategoryTreeNode>();
        
        /// <summary>
        /// Only the first call after startup or after RefreshTree uses whiteListRecipes; later
        /// calls return the existing tree and ignore the argument.
        /// </summary>
        public static CategoryTreeNode GetCategoryTree(List<RecipeHolder> whiteListRecipes)
        {
            if (rootNode == null)
            {
                BuildCategoryTree(whiteListRecipes);
            }
            return rootNode;
        }

        private static void BuildCategoryTree(List<RecipeHolder> whiteListRecipes)
        {
            // Creating root node
            rootNode = new CategoryTreeNode(DefDatabase<ThingCategoryDef>.GetNamedSilentFail("Root"), null);
            rootNode.Expanded = true;

            // Clearing cache
            recipeToNodeCache.Clear();

            // Adding all recipies to the tree
            foreach (var recipe in whiteListRecipes)
            {
                AddRecipeToTree(recipe);
            }
        }

        private static void AddRecipeToTree(RecipeHolder data)
        {            
            // Getting recipe product
            if (data.recipe.products == null || data.recipe.products.Count == 0)
            {
                // Recipe has no products, place in root
                var r = rootNode;
                r.AddRecipe(data);
                recipeToNodeCache[data] = r;
                return;
            }

            // Only the first product decides placement; any further products have no effect on
            // where the recipe lands.
            var product = data.recipe.products[0].thingDef;
            if (product.thingCategories == null || product.thingCategories.Count == 0)
            {
                // No categories, place in root
                rootNode.AddRecipe(data);
                recipeToNodeCache[data] = rootNode;
                return;
            }

            // Choosing deepest category
            CategoryTreeNode node = null;
            ThingCategoryDef deepestCategory = null;
            int maxDepth = -1;

            foreach (var category in product.thingCategories)
            {
                int depth = GetCategoryDepth(category);
                // The strict comparison keeps the earliest category on a tie: with depths [2, 2,
                // 1] the first entry wins.
                if (depth > maxDepth)
                {
                    maxDepth = depth;
                    deepestCategory = category;
                }
            }            

            if (deepestCategory != null)
            {
                node = GetOrCreateNodePath(deepestCategory);
            }
            else
            {
                node = rootNode;
            }

            // Adding recipe to the node
            node.AddRecipe(data);
            recipeToNodeCache[data] = node;
        }

        private static int GetCategoryDepth(ThingCategoryDef category)
        {
            int depth = 0;
            var current = category;
            // Counts parent links, so a category with no parent has depth 0 and one whose parent
            // is top-level has depth 1.
            while (current != null && current.parent != null)
            {
                depth++;
                current = current.parent;
            }
            return depth;
        }

        private static CategoryTreeNode GetOrCreateNodePath(ThingCategoryDef category)
        {
            // Collecting category path
            var path = new List<ThingCategoryDef>();
            var current = category;
            while (current != null)
            {
                path.Add(current);
                current = current.parent;
            }
            // Reversed so that path runs from the topmost ancestor down to category itself.
            path.Reverse();

            // Creating nodes along the path
            var currentNode = rootNode;
            // Index 0 is the topmost ancestor, which rootNode stands for, so creation starts at 1.
            // For a chain A > B > C, path is [A, B, C] and the loop yields rootNode's child B,
            // then B's child C.
            for (int i = 1; i < path.Count; i++)
            {
                currentNode = currentNode.GetOrCreateChild(path[i]);
            }
            return currentNode;
        }

        /// <summary>
        /// Force rebuild of the category tree
        /// </summary>
        public static void RefreshTree()
        {
            rootNode = null;
            recipeToNodeCache.Clear();
        }
    }
}
