/*
 * Node of the recipe category tree: each node keeps its recipes, children keyed by category def
 * and a parent link, while expansion state lives in one static dictionary keyed by category def.
 */
using System.Collections.Generic;
using Verse;

namespace BelriRen
{
    public class CategoryTreeNode
    {
        public List<RecipeHolder> Recipes { get; set; }
        public Dictionary<ThingCategoryDef, CategoryTreeNode> Children { get; set; }
        public ThingCategoryDef categoryDef;
        public CategoryTreeNode Parent { get; set; }
        private static Dictionary<ThingCategoryDef, bool> ExpandHelper = new Dictionary<ThingCategoryDef, bool>();
        /// <summary>
        /// State is shared by every node with the same def across all trees and defaults to
        /// expanded; a node whose categoryDef is null must not use it, since Dictionary rejects
        /// null keys.
        /// </summary>
        public bool Expanded {get => ExpandHelper.TryGetValue(categoryDef, out bool exp) ? exp : true; set => ExpandHelper[categoryDef] = value;}
        //Can be null for zero level

        public CategoryTreeNode(ThingCategoryDef cat, CategoryTreeNode parent = null)
        {
            this.categoryDef = cat;
            Recipes = new List<RecipeHolder>();
            Children = new Dictionary<ThingCategoryDef, CategoryTreeNode>();
            Parent = parent;
        }

        public void AddRecipe(RecipeHolder data)
        {
            if (!Recipes.Contains(data)) // Avoid recipe dupes
            {
                Recipes.Add(data);
            }
        }

        /// <summary>
        /// Returns the existing child for the def, or creates one with this node as parent and
        /// stores it, so each def appears once per parent.
        /// </summary>
        public CategoryTreeNode GetOrCreateChild(ThingCategoryDef cat)
        {
            if (!Children.TryGetValue(cat, out CategoryTreeNode child))
            {
                child = new CategoryTreeNode(cat, this);
                Children[cat] = child;
            }
            return child;
        }
    }
}
