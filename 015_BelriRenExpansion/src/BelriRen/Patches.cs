/*
 * Adds three integrations to the bills interface. The first is a button that creates one per-tag
 * bill for each item needed by the loadout tags of free colonists on the worktable's map, when the
 * table can make that item and no per-tag bill already covers it. The second is a postfix that
 * overlays slashes on the ingredient icons of missing ingredients in a recipe details pane. The
 * third embeds another mod's Bills/Clones tab strip and clone bill view. The other mods are
 * reached only through reflection. Lookups run once and are cached, and each integration turns
 * itself off for the session after its first runtime exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace BelriRenExpansion.BelriRen
{
    /// <summary>
    /// Draws an optional icon button that turns the colonists' loadout tags into per-tag bills on
    /// one worktable. A click follows this path: collect the table's available recipes, map each
    /// required item to a tag, drop items that existing per-tag bills already satisfy, then add and
    /// configure bills for the rest.
    /// </summary>
    internal static class CompositableLoadoutsAutoBillButton
    {
        /// <summary>
        /// The button is an 18-pixel square, and each drawn button advances the caller's x by 20,
        /// which leaves a 2-pixel gap.
        /// </summary>
        private const float ButtonSize = 18f;
        private const float ButtonSpacing = 20f;
        private const int ErrorId = 92641043;

        /// <summary>
        /// Set on the first resolve attempt. Because of this, a failed lookup caches a null access
        /// and is never retried in the session.
        /// </summary>
        private static bool triedResolve;
        /// <summary>
        /// Once set by a drawing exception, Available and Draw stay off for the rest of the
        /// session.
        /// </summary>
        private static bool disabledAfterError;
        /// <summary>
        /// Holds the reflection handles from the single resolve attempt, or null when the other
        /// mod's members could not be found.
        /// </summary>
        private static IntegrationAccess? access;

        /// <summary>
        /// Calling this may trigger the one-time reflection lookup.
        /// </summary>
        public static bool Available
        {
            get
            {
                return !disabledAfterError && TryResolve(out _);
            }
        }

        /// <summary>
        /// Returns the x at which the caller should continue drawing. With x = 100 the result is
        /// 120 when the button is drawn and 100 when it is skipped, disabled or throws. The button
        /// rect is raised by 1 pixel relative to y.
        /// </summary>
        public static float Draw(Building_WorkTable workTable, float x, float y)
        {
            if (disabledAfterError || workTable == null || !TryResolve(out IntegrationAccess? resolvedAccess) || resolvedAccess == null)
            {
                return x;
            }

            try
            {
                Rect buttonRect = new(x, y - 1f, ButtonSize, ButtonSize);
                TooltipHandler.TipRegion(buttonRect, "CompositableLoadouts.AutomaticBillTooltip".Translate());
                if (Widgets.ButtonImageFitted(buttonRect, resolvedAccess.BillsGizmoTexture, Color.white))
                {
                    CreateBillsForTags(workTable, resolvedAccess);
                }

                return x + ButtonSpacing;
            }
            catch (Exception ex)
            {
                // The flag is set before logging, so later frames stop at the first check and
                // never reach the throwing code again.
                disabledAfterError = true;
                Log.ErrorOnce("[BelriRen - Expansion] Compositable Loadouts automatic bill button failed and will be disabled for this session.\n" + ex, ErrorId);
                return x;
            }
        }

        /// <summary>
        /// The order of steps matters. Required items are gathered first, so that coverage by
        /// existing bills can be subtracted before anything is added. The bill list is invalidated
        /// only when at least one bill was actually created.
        /// </summary>
        private static void CreateBillsForTags(Building_WorkTable workTable, IntegrationAccess resolvedAccess)
        {
            BillStack? billStack = workTable.BillStack;
            if (billStack == null)
            {
                return;
            }

            List<RecipeDef> availableRecipes = GetAvailableRecipes(workTable);
            if (availableRecipes.Count == 0)
            {
                return;
            }

            Dictionary<object, object> itemsToTags = GetRequiredItemsForWorkbench(workTable, availableRecipes, resolvedAccess);
            RemoveExistingTagBills(billStack.Bills, itemsToTags, resolvedAccess);

            if (AddMissingTagBills(workTable, availableRecipes, itemsToTags, resolvedAccess) > 0)
            {
                InvalidateActiveBillList();
            }
        }

        /// <summary>
        /// Keeps recipes that are available now and have a produced thing, so every later match on
        /// ProducedThingDef sees a non-null def. A table def without recipes yields an empty list,
        /// which makes the click a no-op.
        /// </summary>
        private static List<RecipeDef> GetAvailableRecipes(Building_WorkTable workTable)
        {
            List<RecipeDef>? allRecipes = workTable.def?.AllRecipes;
            if (allRecipes == null || allRecipes.Count == 0)
            {
                return new List<RecipeDef>();
            }

            List<RecipeDef> availableRecipes = new(allRecipes.Count);
            for (int i = 0; i < allRecipes.Count; i++)
            {
                RecipeDef recipe = allRecipes[i];
                if (recipe?.AvailableNow == true && recipe.ProducedThingDef != null)
                {
                    availableRecipes.Add(recipe);
                }
            }

            return availableRecipes;
        }

        /// <summary>
        /// Builds a map from required-item objects to the tag that needs them, limited to items
        /// whose def one of the available recipes produces. If the same item object appears under
        /// several tags, the tag visited last overwrites the earlier ones, so each item gets
        /// exactly one bill at most. A worktable without a map yields an empty dictionary.
        /// </summary>
        private static Dictionary<object, object> GetRequiredItemsForWorkbench(
            Building_WorkTable workTable,
            List<RecipeDef> availableRecipes,
            IntegrationAccess resolvedAccess)
        {
            Dictionary<object, object> itemsToTags = new();
            Map? map = workTable.Map;
            if (map == null)
            {
                return itemsToTags;
            }

            // Turns the per-recipe check into a set lookup, so each required item costs one
            // Contains call instead of a scan of the recipe list.
            HashSet<ThingDef> producedThingDefs = new();
            for (int i = 0; i < availableRecipes.Count; i++)
            {
                producedThingDefs.Add(availableRecipes[i].ProducedThingDef);
            }

            // Only free colonists are scanned. Pawns without the loadout component contribute no
            // tags, because GetAllTags returns an empty sequence for them.
            List<Pawn> colonists = map.mapPawns.FreeColonists;
            for (int pawnIndex = 0; pawnIndex < colonists.Count; pawnIndex++)
            {
                foreach (object tag in resolvedAccess.GetAllTags(colonists[pawnIndex]))
                {
                    foreach (object requiredItem in resolvedAccess.GetRequiredItems(tag))
                    {
                        ThingDef? itemDef = resolvedAccess.GetItemDef(requiredItem);
                        if (itemDef != null && producedThingDefs.Contains(itemDef))
                        {
                            itemsToTags[requiredItem] = tag;
                        }
                    }
                }
            }

            return itemsToTags;
        }

        /// <summary>
        /// Removes from itemsToTags every item that an existing bill already covers. A bill covers
        /// an item only when it uses the per-tag repeat mode, produces the item's def, and the
        /// item's filter reports itself a subset of that bill. An item with no filter is never
        /// treated as covered, since FilterSubsetOf returns false for null.
        /// </summary>
        private static void RemoveExistingTagBills(
            List<Bill> bills,
            Dictionary<object, object> itemsToTags,
            IntegrationAccess resolvedAccess)
        {
            for (int i = 0; i < bills.Count; i++)
            {
                if (bills[i] is not Bill_Production billProduction
                    || billProduction.repeatMode != resolvedAccess.PerTagRepeatMode)
                {
                    continue;
                }

                ThingDef? producedThingDef = billProduction.recipe?.ProducedThingDef;
                if (producedThingDef == null)
                {
                    continue;
                }

                // Matches are gathered first and removed afterwards, because removing keys from a
                // Dictionary while enumerating its Keys would throw InvalidOperationException.
                List<object> coveredItems = new();
                foreach (object requiredItem in itemsToTags.Keys)
                {
                    if (resolvedAccess.GetItemDef(requiredItem) == producedThingDef
                        && resolvedAccess.FilterSubsetOf(resolvedAccess.GetItemFilter(requiredItem), billProduction))
                    {
                        coveredItems.Add(requiredItem);
                    }
                }

                for (int coveredIndex = 0; coveredIndex < coveredItems.Count; coveredIndex++)
                {
                    itemsToTags.Remove(coveredItems[coveredIndex]);
                }
            }
        }

        /// <summary>
        /// Returns how many bills were created and added. Items with no matching available recipe,
        /// or whose recipe does not produce a Bill_Production, are skipped. That second case is
        /// logged each time it happens.
        /// </summary>
        private static int AddMissingTagBills(
            Building_WorkTable workTable,
            List<RecipeDef> availableRecipes,
            Dictionary<object, object> itemsToTags,
            IntegrationAccess resolvedAccess)
        {
            int addedBills = 0;
            foreach (KeyValuePair<object, object> itemToTag in itemsToTags)
            {
                object item = itemToTag.Key;
                object tag = itemToTag.Value;
                ThingDef? itemDef = resolvedAccess.GetItemDef(item);
                RecipeDef? matchingRecipe = GetRecipeForThing(availableRecipes, itemDef);
                if (matchingRecipe == null)
                {
                    continue;
                }

                // BillUtility.MakeNewBill returns the recipe's bill type. Only Bill_Production
                // carries the repeat mode, target count and filter settings that ConfigureBill
                // writes.
                if (BillUtility.MakeNewBill(matchingRecipe) is not Bill_Production newBill)
                {
                    Log.Error("[BelriRen - Expansion] Compositable Loadouts could not create bill for " + itemDef.defName);
                    continue;
                }

                ConfigureBill(workTable, newBill, item, tag, resolvedAccess);
                addedBills++;
            }

            return addedBills;
        }

        /// <summary>
        /// Sets a static flag on the bills drawer so that its filtered bill list is rebuilt and the
        /// new bills appear.
        /// </summary>
        private static void InvalidateActiveBillList()
        {
            global::BelriRen.TabBillsDrawer.shouldRefreshFilter = true;
        }

        /// <summary>
        /// Returns the first available recipe whose product equals the def. A null def matches
        /// nothing, because GetAvailableRecipes already dropped recipes without a product.
        /// </summary>
        private static RecipeDef? GetRecipeForThing(List<RecipeDef> availableRecipes, ThingDef? thingDef)
        {
            for (int i = 0; i < availableRecipes.Count; i++)
            {
                RecipeDef recipe = availableRecipes[i];
                if (recipe.ProducedThingDef == thingDef)
                {
                    return recipe;
                }
            }

            return null;
        }

        /// <summary>
        /// Turns a fresh bill into a per-tag bill. It links the bill to the tag, uses the per-tag
        /// repeat mode with target 1 and repeat count 0, and counts equipped items. It then copies
        /// the item's filter into the ingredient filter. The bill is added to the stack only after
        /// all settings are written, and a silent, historical message names the item and the tag.
        /// </summary>
        private static void ConfigureBill(
            Building_WorkTable workTable,
            Bill_Production bill,
            object item,
            object tag,
            IntegrationAccess resolvedAccess)
        {
            object itemFilter = resolvedAccess.GetItemFilter(item);

            resolvedAccess.SetTagForBill(bill, tag);
            bill.repeatMode = resolvedAccess.PerTagRepeatMode;
            bill.targetCount = 1;
            bill.repeatCount = 0;
            bill.includeEquipped = true;
            bill.limitToAllowedStuff = true;
            resolvedAccess.CopyFilterTo(itemFilter, bill.ingredientFilter);
            // This assignment decides the final value: stuff is limited exactly when the item's
            // filter is not generic. For a generic filter it ends up false, whatever the earlier
            // line set.
            bill.limitToAllowedStuff = !resolvedAccess.IsGenericFilter(itemFilter);

            // The quality range is overwritten only when the filter asks for a specific range.
            // Otherwise the bill keeps the range it was created with. The hit point range below
            // follows the same rule.
            if (resolvedAccess.HasSpecificQualityRange(itemFilter))
            {
                bill.qualityRange = resolvedAccess.GetQualityRange(itemFilter);
            }

            if (resolvedAccess.HasSpecificHitpointRange(itemFilter))
            {
                bill.hpRange = resolvedAccess.GetHitpointRange(itemFilter);
            }

            workTable.BillStack.AddBill(bill);
            Messages.Message(
                "CompositableLoadouts.BillAddedFlavour".Translate(
                    resolvedAccess.PrintItem(item),
                    resolvedAccess.GetTagName(tag)),
                MessageTypeDefOf.SilentInput,
                historical: true);
        }

        /// <summary>
        /// Runs IntegrationAccess.TryCreate at most once per session and hands out the cached
        /// result afterwards. It returns false whenever that result is null.
        /// </summary>
        private static bool TryResolve(out IntegrationAccess? resolvedAccess)
        {
            if (!triedResolve)
            {
                triedResolve = true;
                access = IntegrationAccess.TryCreate();
            }

            resolvedAccess = access;
            return resolvedAccess != null;
        }

        /// <summary>
        /// Holds the types, properties, fields and methods of the other mod, all looked up by name.
        /// An instance exists only when TryCreate found every one of them, so the wrapper methods
        /// use the handles without null checks. Items, tags, loadouts and filters are passed around
        /// as plain objects.
        /// </summary>
        private sealed class IntegrationAccess
        {
            private readonly Type loadoutComponentType;
            private readonly PropertyInfo loadoutProperty;
            private readonly PropertyInfo allTagsProperty;
            private readonly FieldInfo requiredItemsField;
            private readonly FieldInfo tagNameField;
            private readonly PropertyInfo itemDefProperty;
            private readonly PropertyInfo itemFilterProperty;
            private readonly MethodInfo itemPrintMethod;
            private readonly MethodInfo filterSubsetOfMethod;
            private readonly MethodInfo filterCopyToMethod;
            private readonly PropertyInfo filterGenericProperty;
            private readonly PropertyInfo filterSpecificQualityRangeProperty;
            private readonly PropertyInfo filterQualityRangeProperty;
            private readonly PropertyInfo filterSpecificHitpointRangeProperty;
            private readonly PropertyInfo filterHitpointRangeProperty;
            private readonly MethodInfo setTagForBillMethod;

            private IntegrationAccess(
                Type loadoutComponentType,
                PropertyInfo loadoutProperty,
                PropertyInfo allTagsProperty,
                FieldInfo requiredItemsField,
                FieldInfo tagNameField,
                PropertyInfo itemDefProperty,
                PropertyInfo itemFilterProperty,
                MethodInfo itemPrintMethod,
                MethodInfo filterSubsetOfMethod,
                MethodInfo filterCopyToMethod,
                PropertyInfo filterGenericProperty,
                PropertyInfo filterSpecificQualityRangeProperty,
                PropertyInfo filterQualityRangeProperty,
                PropertyInfo filterSpecificHitpointRangeProperty,
                PropertyInfo filterHitpointRangeProperty,
                MethodInfo setTagForBillMethod,
                Texture2D billsGizmoTexture,
                BillRepeatModeDef perTagRepeatMode)
            {
                this.loadoutComponentType = loadoutComponentType;
                this.loadoutProperty = loadoutProperty;
                this.allTagsProperty = allTagsProperty;
                this.requiredItemsField = requiredItemsField;
                this.tagNameField = tagNameField;
                this.itemDefProperty = itemDefProperty;
                this.itemFilterProperty = itemFilterProperty;
                this.itemPrintMethod = itemPrintMethod;
                this.filterSubsetOfMethod = filterSubsetOfMethod;
                this.filterCopyToMethod = filterCopyToMethod;
                this.filterGenericProperty = filterGenericProperty;
                this.filterSpecificQualityRangeProperty = filterSpecificQualityRangeProperty;
                this.filterQualityRangeProperty = filterQualityRangeProperty;
                this.filterSpecificHitpointRangeProperty = filterSpecificHitpointRangeProperty;
                this.filterHitpointRangeProperty = filterHitpointRangeProperty;
                this.setTagForBillMethod = setTagForBillMethod;
                BillsGizmoTexture = billsGizmoTexture;
                PerTagRepeatMode = perTagRepeatMode;
            }

            public Texture2D BillsGizmoTexture { get; }
            public BillRepeatModeDef PerTagRepeatMode { get; }

            /// <summary>
            /// Resolves the types first, by full name. If any type is missing it returns null
            /// quietly, with nothing logged. It then resolves the members and reads two static
            /// values. Any exception during lookup is logged as a warning and also gives null, so
            /// callers only have to test for null.
            /// </summary>
            public static IntegrationAccess? TryCreate()
            {
                try
                {
                    Type? loadoutComponentType = AccessTools.TypeByName("Inventory.LoadoutComponent");
                    Type? loadoutType = AccessTools.TypeByName("Inventory.Loadout");
                    Type? tagType = AccessTools.TypeByName("Inventory.Tag");
                    Type? itemType = AccessTools.TypeByName("Inventory.Item");
                    Type? filterType = AccessTools.TypeByName("Inventory.Filter");
                    Type? texturesType = AccessTools.TypeByName("Inventory.Textures");
                    Type? repeatModeType = AccessTools.TypeByName("Inventory.InvBillRepeatModeDefOf");
                    Type? managerType = AccessTools.TypeByName("Inventory.LoadoutManager");
                    if (loadoutComponentType == null
                        || loadoutType == null
                        || tagType == null
                        || itemType == null
                        || filterType == null
                        || texturesType == null
                        || repeatModeType == null
                        || managerType == null)
                    {
                        return null;
                    }

                    PropertyInfo? loadoutProperty = AccessTools.Property(loadoutComponentType, "Loadout");
                    PropertyInfo? allTagsProperty = AccessTools.Property(loadoutType, "AllTags");
                    FieldInfo? requiredItemsField = AccessTools.Field(tagType, "requiredItems");
                    FieldInfo? tagNameField = AccessTools.Field(tagType, "name");
                    PropertyInfo? itemDefProperty = AccessTools.Property(itemType, "Def");
                    PropertyInfo? itemFilterProperty = AccessTools.Property(itemType, "Filter");
                    MethodInfo? itemPrintMethod = AccessTools.Method(itemType, "Print");
                    // Parameter types are given for these methods so that only the overload with
                    // the expected signature is taken. A mismatch produces null and disables the
                    // integration.
                    MethodInfo? filterSubsetOfMethod = AccessTools.Method(filterType, "SubsetOf", new[] { typeof(Bill_Production) });
                    MethodInfo? filterCopyToMethod = AccessTools.Method(filterType, "CopyTo", new[] { typeof(ThingFilter) });
                    PropertyInfo? filterGenericProperty = AccessTools.Property(filterType, "Generic");
                    PropertyInfo? filterSpecificQualityRangeProperty = AccessTools.Property(filterType, "SpecificQualityRange");
                    PropertyInfo? filterQualityRangeProperty = AccessTools.Property(filterType, "QualityRange");
                    PropertyInfo? filterSpecificHitpointRangeProperty = AccessTools.Property(filterType, "SpecificHitpointRange");
                    PropertyInfo? filterHitpointRangeProperty = AccessTools.Property(filterType, "HpRange");
                    MethodInfo? setTagForBillMethod = AccessTools.Method(managerType, "SetTagForBill", new[] { typeof(Bill_Production), tagType });

                    // Both values come from static fields, hence the null target. If a field is
                    // missing, the null-conditional turns the value into null, and the type
                    // patterns in the check below reject it, just as they reject a value of the
                    // wrong type.
                    object? billsGizmoValue = AccessTools.Field(texturesType, "BillsGizmoTex")?.GetValue(null);
                    object? repeatModeValue = AccessTools.Field(repeatModeType, "W_PerTag")?.GetValue(null);
                    if (loadoutProperty == null
                        || allTagsProperty == null
                        || requiredItemsField == null
                        || tagNameField == null
                        || itemDefProperty == null
                        || itemFilterProperty == null
                        || itemPrintMethod == null
                        || filterSubsetOfMethod == null
                        || filterCopyToMethod == null
                        || filterGenericProperty == null
                        || filterSpecificQualityRangeProperty == null
                        || filterQualityRangeProperty == null
                        || filterSpecificHitpointRangeProperty == null
                        || filterHitpointRangeProperty == null
                        || setTagForBillMethod == null
                        || billsGizmoValue is not Texture2D billsGizmoTexture
                        || repeatModeValue is not BillRepeatModeDef perTagRepeatMode)
                    {
                        return null;
                    }

                    return new IntegrationAccess(
                        loadoutComponentType,
                        loadoutProperty,
                        allTagsProperty,
                        requiredItemsField,
                        tagNameField,
                        itemDefProperty,
                        itemFilterProperty,
                        itemPrintMethod,
                        filterSubsetOfMethod,
                        filterCopyToMethod,
                        filterGenericProperty,
                        filterSpecificQualityRangeProperty,
                        filterQualityRangeProperty,
                        filterSpecificHitpointRangeProperty,
                        filterHitpointRangeProperty,
                        setTagForBillMethod,
                        billsGizmoTexture,
                        perTagRepeatMode);
                }
                catch (Exception ex)
                {
                    Log.Warning("[BelriRen - Expansion] Could not initialize Compositable Loadouts integration; automatic bill button will be skipped.\n" + ex);
                    return null;
                }
            }

            /// <summary>
            /// Returns an empty sequence for a pawn without the loadout component. Otherwise it
            /// enumerates the loadout's AllTags value, with nulls removed.
            /// </summary>
            public IEnumerable<object> GetAllTags(Pawn pawn)
            {
                object? loadout = GetLoadout(pawn);
                if (loadout == null)
                {
                    return Array.Empty<object>();
                }

                return Enumerate(allTagsProperty.GetValue(loadout));
            }

            public IEnumerable<object> GetRequiredItems(object tag)
            {
                // The field value is read as soon as the method is called, but the items are
                // produced lazily as the caller iterates them.
                return Enumerate(requiredItemsField.GetValue(tag));
            }

            public ThingDef? GetItemDef(object item)
            {
                return itemDefProperty.GetValue(item) as ThingDef;
            }

            public object? GetItemFilter(object item)
            {
                return itemFilterProperty.GetValue(item);
            }

            /// <summary>
            /// Treats a null filter as not being a subset. Otherwise it calls the reflected
            /// SubsetOf on the filter with the bill, and unboxes the boolean result.
            /// </summary>
            public bool FilterSubsetOf(object? filter, Bill_Production bill)
            {
                return filter != null && (bool)filterSubsetOfMethod.Invoke(filter, new object[] { bill });
            }

            public void SetTagForBill(Bill_Production bill, object tag)
            {
                // The reflected method is invoked with a null target, so the lookup must have
                // found a static method taking the bill and a tag.
                setTagForBillMethod.Invoke(null, new object[] { bill, tag });
            }

            public void CopyFilterTo(object filter, ThingFilter thingFilter)
            {
                // Writes the item filter's settings into the bill's ingredient ThingFilter through
                // the reflected CopyTo.
                filterCopyToMethod.Invoke(filter, new object[] { thingFilter });
            }

            public bool IsGenericFilter(object filter)
            {
                return (bool)filterGenericProperty.GetValue(filter);
            }

            public bool HasSpecificQualityRange(object filter)
            {
                return (bool)filterSpecificQualityRangeProperty.GetValue(filter);
            }

            public QualityRange GetQualityRange(object filter)
            {
                return (QualityRange)filterQualityRangeProperty.GetValue(filter);
            }

            public bool HasSpecificHitpointRange(object filter)
            {
                return (bool)filterSpecificHitpointRangeProperty.GetValue(filter);
            }

            public FloatRange GetHitpointRange(object filter)
            {
                return (FloatRange)filterHitpointRangeProperty.GetValue(filter);
            }

            public string PrintItem(object item)
            {
                // Returns an empty string when Print yields null or something other than a string,
                // so the message text still formats.
                return itemPrintMethod.Invoke(item, Array.Empty<object>()) as string ?? string.Empty;
            }

            public string GetTagName(object tag)
            {
                // As with PrintItem, a missing or non-string name becomes an empty string.
                return tagNameField.GetValue(tag) as string ?? string.Empty;
            }

            /// <summary>
            /// Scans the pawn's comps in order and reads Loadout from the first comp that is an
            /// instance of the loadout component type. It returns null when no comp matches.
            /// </summary>
            private object? GetLoadout(Pawn pawn)
            {
                List<ThingComp> comps = pawn.AllComps;
                for (int i = 0; i < comps.Count; i++)
                {
                    ThingComp comp = comps[i];
                    if (loadoutComponentType.IsInstanceOfType(comp))
                    {
                        return loadoutProperty.GetValue(comp);
                    }
                }

                return null;
            }

            /// <summary>
            /// Accepts any non-generic IEnumerable and skips null elements. A null or
            /// non-enumerable value yields an empty sequence instead of throwing.
            /// </summary>
            private static IEnumerable<object> Enumerate(object? value)
            {
                if (value is not System.Collections.IEnumerable enumerable)
                {
                    yield break;
                }

                foreach (object? item in enumerable)
                {
                    if (item != null)
                    {
                        yield return item;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A Harmony postfix for the recipe details pane. It works out which ingredients are missing,
    /// walks the cached ingredient list with its own icon layout and wrap rule, and draws a slash
    /// over the icon of each missing ingredient. It draws no icons or labels itself.
    /// </summary>
    internal static class DrawIngredientsMissingSlashesPatch
    {
        private const int ErrorId = 92641038;

        /// <summary>
        /// Catches every exception and logs it once under its id, so that a drawing failure never
        /// escapes into the patched method. The postfix keeps running on later frames.
        /// </summary>
        public static void Postfix(Rect initialRect, global::BelriRen.RecipeSelection selection)
        {
            try
            {
                Draw(initialRect, selection);
            }
            catch (Exception ex)
            {
                Log.ErrorOnce("[BelriRen - Expansion] Missing ingredient slashes failed while drawing the recipe details pane.\n" + ex, ErrorId);
            }
        }

        private static void Draw(Rect initialRect, global::BelriRen.RecipeSelection selection)
        {
            if (selection?.SelectedRecipe == null || selection.IngredientsCache == null)
            {
                return;
            }

            // Falls back to the table last selected in the bills drawer when the selection has no
            // worktable.
            Building_WorkTable? workTable = selection.workTable ?? global::BelriRen.TabBillsDrawer.LastSelTable;
            // Returns without drawing when the check reports nothing, which leaves
            // missingIngredients unused.
            if (!MissingIngredientIconSlashes.TryGetMissingIngredients(
                    selection.SelectedRecipe,
                    workTable,
                    selection.style,
                    selection.material,
                    selection.SelectedBill,
                    false,
                    out HashSet<IngredientCount>? missingIngredients))
            {
                return;
            }

            DrawIngredientSlashes(initialRect, selection, missingIngredients);
        }

        private static void DrawIngredientSlashes(
            Rect initialRect,
            global::BelriRen.RecipeSelection selection,
            HashSet<IngredientCount> missingIngredients)
        {
            // The layout starts from the pane rect shrunk by 4 pixels on every side, and the first
            // row is offset by the width of the translated "Ingredients:" label.
            Rect mainRect = initialRect.ContractedBy(4f);
            Vector2 labelSize = Text.CalcSize("Ingredients".Translate() + ":");
            // The available width for icons shrinks when a make button occupies the right edge.
            // See GetIngredientRightEdge.
            float ingredientRightEdge = GetIngredientRightEdge(mainRect, selection);
            float rowOffset = 0f;
            float currentX = GetFirstIconCenterX(mainRect, labelSize);

            for (int ingredientIndex = 0; ingredientIndex < selection.IngredientsCache.Count; ingredientIndex++)
            {
                global::BelriRen.TabBillsDrawer.IngredientBake bake = selection.IngredientsCache[ingredientIndex];
                if (bake?.Batch == null || bake.Batch.Count == 0)
                {
                    continue;
                }

                // Cycles through a bake's batch alternatives, moving to the next roughly every 100
                // frames. At frame 340, for example, 3.4 rounds to 3, and with 2 alternatives the
                // index is 3 % 2 = 1. Only that alternative's count affects the width.
                int cycledBatchIndex = Mathf.RoundToInt(Time.frameCount / 100f) % bake.Batch.Count;
                int count = bake.Batch[cycledBatchIndex].Item1;
                // The width of the "xN" count label plus 5 pixels of padding. It is used both for
                // the wrap test and to advance x.
                float countLabelWidth = Text.CalcSize($"x{count}").x + 5f;

                // Wrap to a new row when the next icon and its count label would cross the right edge.
                if (currentX + global::BelriRen.TabBillsDrawer.IngredientSizeIcon / 2f + 4f + countLabelWidth >= ingredientRightEdge - 4f)
                {
                    currentX = GetFirstIconCenterX(mainRect, labelSize);
                    rowOffset += global::BelriRen.TabBillsDrawer.IngredientSizeIcon;
                }

                // Centres the icon horizontally on currentX and vertically on the label's middle
                // line, moved down by one icon height for each wrapped row.
                Rect iconRect = RectCentered(currentX, mainRect.y + labelSize.y / 2f + rowOffset, global::BelriRen.TabBillsDrawer.IngredientSizeIcon);
                // Missing ingredients get a slash. Present ones are still measured, so the icons
                // that follow stay at their positions.
                if (MissingIngredientIconSlashes.IsDetailedIngredientMissing(bake, missingIngredients))
                {
                    MissingIngredientIconSlashes.DrawSlash(iconRect);
                }

                // This rect is built only for its right edge. The advance equals icon size + 4 +
                // countLabelWidth. With a 24-pixel icon and a 25-pixel label, x moves by 53.
                Rect countRect = new(
                    iconRect.xMax + 4f,
                    mainRect.y + rowOffset,
                    countLabelWidth,
                    mainRect.height);
                currentX += countRect.xMax - iconRect.xMin;
            }
        }

        /// <summary>
        /// Reserves ButtonMakeWidth on the right when an exact recipe is selected or the selected
        /// bill is a production bill. In every other case the full width is used.
        /// </summary>
        private static float GetIngredientRightEdge(Rect rect, global::BelriRen.RecipeSelection selection)
        {
            if (selection.SelectedExaclyRecipe || selection.SelectedBill is Bill_Production)
            {
                return rect.xMax - global::BelriRen.TabBillsDrawer.ButtonMakeWidth;
            }

            return rect.xMax;
        }

        /// <summary>
        /// Returns the centre x of the first icon in a row: the left edge, plus the label width, a
        /// 10-pixel gap and half an icon. With x = 10, an 80-pixel label and a 24-pixel icon, that
        /// is 10 + 80 + 10 + 12 = 112.
        /// </summary>
        private static float GetFirstIconCenterX(Rect rect, Vector2 labelSize)
        {
            return rect.x + labelSize.x + 10f + global::BelriRen.TabBillsDrawer.IngredientSizeIcon / 2f;
        }

        /// <summary>
        /// Builds a square of the given size centred on the point.
        /// </summary>
        private static Rect RectCentered(float x, float y, float size)
        {
            return new Rect(x - size / 2f, y - size / 2f, size, size);
        }
    }

    /// <summary>
    /// Draws a Bills/Clones tab strip and the clone bill view of another mod inside this bills
    /// interface. It uses a delegate to that mod's DoClones method and refs to its static billtab
    /// and searchString fields, so a tab chosen or a search typed here is the same state that mod
    /// reads. The integration is gated by a setting and by a one-time resolve, and is turned off
    /// for the session after the first exception.
    /// </summary>
    internal static class DubsMintMenusBillClones
    {
        /// <summary>
        /// Public height of the strip, for callers that reserve room for the tabs. It has the same
        /// value as TabHeight.
        /// </summary>
        public const float TabStripHeight = 22f;

        private const float TabHeight = 22f;
        private const float MaxTabWidth = 96f;
        /// <summary>
        /// These indices are written directly into the other mod's billtab field, so 0 selects its
        /// bills view and 1 its clones view.
        /// </summary>
        private const int BillsTabIndex = 0;
        private const int ClonesTabIndex = 1;
        private const int ErrorId = 92641043;

        private static readonly Color ActiveTextColor = new Color32(224, 224, 224, 255);
        private static readonly Color InactiveTextColor = new Color32(150, 150, 150, 255);
        private static readonly Color HoverTextColor = Color.white;
        private static readonly Color ActiveUnderlineColor = new Color32(117, 117, 122, 255);

        private static DrawClonesDelegate? drawClones;
        private static AccessTools.FieldRef<int>? billTabRef;
        private static AccessTools.FieldRef<string>? searchStringRef;
        /// <summary>
        /// A single reused set. It is filled with the one table just before the clone draw call and
        /// emptied in finally, so it holds no table between calls.
        /// </summary>
        private static readonly HashSet<Building> SelectedTables = new HashSet<Building>();
        private static bool triedResolve;
        private static bool disabledAfterError;

        /// <summary>
        /// A missing settings object counts as enabled. The setting is checked before TryResolve,
        /// so turning it off skips the reflection lookup entirely.
        /// </summary>
        public static bool Available
        {
            get
            {
                return !disabledAfterError
                    && (BelriRenExpansionMod.Settings?.ShowDubsMintMenusClonesTab ?? true)
                    && TryResolve();
            }
        }

        /// <summary>
        /// True only when the integration is usable and the shared tab field currently holds the
        /// clones index.
        /// </summary>
        public static bool CloneTabActive
        {
            get
            {
                return Available && BillTab == ClonesTabIndex;
            }
        }

        /// <summary>
        /// Reads and writes the other mod's search string. When unavailable, reads give an empty
        /// string and writes are ignored. A null value is stored as an empty string.
        /// </summary>
        public static string SearchText
        {
            get
            {
                if (!Available)
                {
                    return string.Empty;
                }

                return searchStringRef() ?? string.Empty;
            }
            set
            {
                if (!Available)
                {
                    return;
                }

                searchStringRef() = value ?? string.Empty;
            }
        }

        public static void ClearSearch()
        {
            if (Available)
            {
                searchStringRef() = string.Empty;
            }
        }

        /// <summary>
        /// Places two tabs side by side along the bottom of the rect, starting at its left edge.
        /// Each tab is min(96, width / 3) wide: for a 240-wide rect the tabs are 80 wide, covering
        /// x..x+80 and x+80..x+160. Font, anchor and colour are restored in finally, even when
        /// drawing throws.
        /// </summary>
        public static void DrawTabs(Rect rect)
        {
            if (!Available)
            {
                return;
            }

            Color previousColor = GUI.color;
            TextAnchor previousAnchor = Text.Anchor;
            GameFont previousFont = Text.Font;

            try
            {
                float tabWidth = Mathf.Min(MaxTabWidth, rect.width / 3f);
                Rect stripRect = new Rect(
                    rect.x,
                    rect.y + rect.height - TabHeight,
                    tabWidth,
                    TabHeight);

                DrawTab(stripRect, BillsTabIndex, "Mint.Bills".Translate());
                stripRect.x = stripRect.xMax;
                DrawTab(stripRect, ClonesTabIndex, "Mint.Clones".Translate());
            }
            catch (Exception ex)
            {
                DisableAfterError("[BelriRen - Expansion] Dubs Mint Menus bill clone tabs failed and will be disabled for this session.\n" + ex);
            }
            finally
            {
                Text.Font = previousFont;
                Text.Anchor = previousAnchor;
                GUI.color = previousColor;
            }
        }

        /// <summary>
        /// Returns true only when the clone view was drawn. It returns false when the integration
        /// is unavailable, when there is no table, or after an exception, which also disables the
        /// integration. The other mod's draw method receives a set that contains only this
        /// worktable.
        /// </summary>
        public static bool TryDrawClones(Rect rect, Building_WorkTable workTable)
        {
            if (!Available || workTable == null)
            {
                return false;
            }

            Color previousColor = GUI.color;
            TextAnchor previousAnchor = Text.Anchor;
            GameFont previousFont = Text.Font;

            try
            {
                SelectedTables.Clear();
                SelectedTables.Add(workTable);
                drawClones(rect, SelectedTables);
                return true;
            }
            catch (Exception ex)
            {
                DisableAfterError("[BelriRen - Expansion] Dubs Mint Menus clone bill view failed and will be disabled for this session.\n" + ex);
                return false;
            }
            finally
            {
                SelectedTables.Clear();
                Text.Font = previousFont;
                Text.Anchor = previousAnchor;
                GUI.color = previousColor;
            }
        }

        /// <summary>
        /// Falls back to the bills index when no field ref exists, and ignores writes in that case.
        /// </summary>
        private static int BillTab
        {
            get
            {
                return billTabRef != null ? billTabRef() : BillsTabIndex;
            }
            set
            {
                if (billTabRef != null)
                {
                    billTabRef() = value;
                }
            }
        }

        /// <summary>
        /// A click selects the tab and marks it active in the same frame, so the underline appears
        /// without waiting for the next frame. Hover colour takes precedence over the active and
        /// inactive colours. The active tab gets a 2-pixel underline, inset 8 pixels on each side.
        /// </summary>
        private static void DrawTab(Rect rect, int tabIndex, string label)
        {
            bool active = BillTab == tabIndex;
            bool hovered = Mouse.IsOver(rect);

            if (Widgets.ButtonInvisible(rect))
            {
                BillTab = tabIndex;
                active = true;
            }

            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.MiddleCenter;
            GUI.color = hovered ? HoverTextColor : (active ? ActiveTextColor : InactiveTextColor);
            Widgets.Label(rect, label);

            if (active)
            {
                Widgets.DrawBoxSolid(
                    new Rect(rect.x + 8f, rect.yMax - 2f, rect.width - 16f, 2f),
                    ActiveUnderlineColor);
            }
        }

        /// <summary>
        /// The first call performs the lookup, and every later call only reports whether all three
        /// handles were obtained. If the patch type is missing, the handles stay null and the
        /// result is false for the rest of the session.
        /// </summary>
        private static bool TryResolve()
        {
            if (triedResolve)
            {
                return drawClones != null && billTabRef != null && searchStringRef != null;
            }

            triedResolve = true;
            try
            {
                Type? patchType = AccessTools.TypeByName("DubsMintMenus.Patch_BillStack_DoListing");
                if (patchType == null)
                {
                    return false;
                }

                // DoClones is bound by its exact parameter types. The two fields are accessed as
                // refs to static fields, so reads and writes go straight to the other mod's
                // storage.
                drawClones = AccessTools.MethodDelegate<DrawClonesDelegate>(
                    AccessTools.Method(patchType, "DoClones", new[] { typeof(Rect), typeof(HashSet<Building>) }));
                billTabRef = AccessTools.StaticFieldRefAccess<int>(AccessTools.Field(patchType, "billtab"));
                searchStringRef = AccessTools.StaticFieldRefAccess<string>(AccessTools.Field(patchType, "searchString"));

                return drawClones != null && billTabRef != null && searchStringRef != null;
            }
            catch (Exception ex)
            {
                Log.Warning("[BelriRen - Expansion] Could not initialize Dubs Mint Menus clone bill integration; clone bill tabs will be skipped.\n" + ex);
                return false;
            }
        }

        /// <summary>
        /// Turns off Available for the session and logs the message once under this class's error
        /// id.
        /// </summary>
        private static void DisableAfterError(string message)
        {
            disabledAfterError = true;
            Log.ErrorOnce(message, ErrorId);
        }

        /// <summary>
        /// Must match the parameter list of the reflected DoClones method for the delegate binding
        /// to succeed.
        /// </summary>
        private delegate void DrawClonesDelegate(Rect rect, HashSet<Building> selectedTables);
    }
}
