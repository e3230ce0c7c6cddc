/*
 * Turns a ThingDef's thing categories into lowercase filter tags through
 * FilterMappingHelper.MapCategory, mapping both each category and its direct parent. Results are
 * cached per ThingDef until ClearCache. CacheAllUniqueCategories gathers tags over the products of
 * a recipe list, plus normalised apparel layer names, into allRecipeCategories, which the filter
 * help text lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace BelriRen
{
    public class CategoryUtils
    {
        
        /// <summary>
        /// Replaced wholesale by CacheAllUniqueCategories; each entry is a colored prefix symbol
        /// followed by a tag.
        /// </summary>
        public static List<string> allRecipeCategories = new List<string>();
        
        /// <summary>
        /// The cached list itself is returned to callers, so every caller shares the same instance
        /// for a given ThingDef.
        /// </summary>
        private static readonly Dictionary<ThingDef, List<string>> categoryCache = new Dictionary<ThingDef, List<string>>();
        
        public static List<string> GetItemCategoryUni(ThingDef item)
        {
            // Null input gets a fresh empty list that is not cached.
            if (item == null || item.thingCategories == null)
                return new List<string>();

            if (categoryCache.TryGetValue(item, out var cachedSet))
                return cachedSet;

            // A set, so two categories sharing a parent add the parent's tag only once.
            var names = new HashSet<string>();

            foreach (var cat in item.thingCategories)
            {
                if (cat == null)
                    continue;

                if (cat.parent != null){
                    // DefNames are lowercased and stripped of spaces before lookup, e.g. FoodMeals
                    // becomes foodmeals and maps to meals; a null tag, as for root, is dropped.
                    string? parentTag = FilterMappingHelper.MapCategory(cat.parent.defName.ToLower().Replace(" ", ""));
                    if (parentTag !=null){names.Add(parentTag);}

                }

                string? tag = FilterMappingHelper.MapCategory(cat.defName.ToLower().Replace(" ", ""));
                if (tag != null){names.Add(tag);}
            }
            categoryCache[item] = names.ToList();
            return categoryCache[item];
        }
        /// <summary>
        /// Returns (display label, defName) pairs for each category and its parent without mapping
        /// or caching; duplicate pairs are skipped by a linear Contains check.
        /// </summary>
        public static List<(string, string)> GetItemCategoryTranslatedNoCache(ThingDef item)
        {
            if (item == null || item.thingCategories == null)
                return new List<(string, string)>();

            var collect = new List<(string, string)>();

            foreach (var cat in item.thingCategories)
            {
                if (cat == null)
                    continue;

                if (cat.parent != null && (string)cat.parent.LabelCap != null )
                {
                    if (!collect.Contains((cat.parent.LabelCap, cat.parent.defName))){
                        collect.Add((cat.parent.LabelCap, cat.parent.defName));
                    }
                    
                }
                if ((string)cat.LabelCap != null)
                {
                    if (!collect.Contains((cat.LabelCap, cat.defName))){
                        collect.Add((cat.LabelCap, cat.defName));
                    }
                }
            }
            return collect;
        }

        public static void ClearCache() => categoryCache.Clear();


        /// <summary>
        /// Recipes that produce no ThingDef, or whose product has no mapped tags, add nothing.
        /// </summary>
        public static void CacheAllUniqueCategories(List<RecipeDef> availableRecipes)
        {
            HashSet<string> uniqueCategories = new HashSet<string>();
            HashSet<string> uniqueApparelLayerCategories = new HashSet<string>();

            foreach (var recipe in availableRecipes)
            {
                var thing = recipe.ProducedThingDef;
                if (thing == null)
                    continue;

                var names = GetItemCategoryUni(thing);
                if (names.NullOrEmpty()){continue;}
                uniqueCategories.AddRange(names);
                if (thing.IsApparel && thing.apparel != null)
                {
                    // Layer labels go through MapApparelLayer so they match the normalised form
                    // the filter compares against.
                    var layerTags = thing.apparel.layers.Select(x => FilterMappingHelper.MapApparelLayer(x.LabelCap.ToString())).ToList() ?? null;
                    if (layerTags.NullOrEmpty()){continue;}
                    uniqueApparelLayerCategories.AddRange(layerTags);
                }
            }

            // Category tags come first, then apparel layer tags; both come from HashSets, so order
            // within each group is not fixed.
            allRecipeCategories = uniqueCategories.Select(name => FilterMappingHelper.CategorySymbolColored + name).ToList();
            if (uniqueApparelLayerCategories.Any()){
                allRecipeCategories.AddRange(uniqueApparelLayerCategories.Select(name => FilterMappingHelper.ApparelSymbolColored + name));
            }
        }

        /// <summary>
        /// Logs every category of every ThingDef as a normalised label = defName pair, the defName
        /// side in the lowercase, space-free form that the mapping table is keyed on.
        /// </summary>
        public static void DebugPrintAllCategories()
        {
            var categories = new HashSet<string>();
            foreach (var def in DefDatabase<ThingDef>.AllDefs)
            {
                if (def.thingCategories != null)
                {
                    foreach (var cat in def.thingCategories)
                    {
                        if (cat != null)
                        {
                            if (cat.parent != null)
                            {
                                var parentName = FilterMappingHelper.CategorySymbol + cat.parent.LabelCap.ToLower().Replace(" ", "");
                                var parentDefName = FilterMappingHelper.CategorySymbol + cat.parent.defName.ToLower().Replace(" ", "");
                                categories.Add($"{parentName} = {parentDefName}");
                            }
                            var name = FilterMappingHelper.CategorySymbol + cat.LabelCap.ToLower().Replace(" ", "");
                            var defName = FilterMappingHelper.CategorySymbol + cat.defName.ToLower().Replace(" ", "");
                            categories.Add($"{name} = {defName}");
                        }
                    }
                }
            }

            Log.Message("categories2: " + string.Join(", ", categories));
        }
        
    }
}
