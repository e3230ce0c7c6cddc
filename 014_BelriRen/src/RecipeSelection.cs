/*
 * Holds one selected recipe, optionally tied to an existing bill, together with the chosen
 * material, ammo and the ingredient and stat data derived from them. DoCache turns the recipe's
 * ingredients into IngredientBake entries and a summed price, then hands the material to
 * RefreshStatCache, which builds the StatCache for the produced thing. SelectBetterMaterial is
 * where every material change made from these menus arrives: it writes the material to the bill
 * when there is one, re-caches and asks RecipeComparator to compare again. The two menu builders
 * create float options whose actions call back into SelectBetterMaterial, and
 * GetDistinctProductsFromIngredients is a separate static helper for butchery and smelting
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using Verse.Sound;
using Verse.AI;
using Verse.AI.Group;
using UnityEngine.SocialPlatforms;
using static BelriRen.StatCache;
using static BelriRen.TabBillsDrawer;
using static BelriRen.StatMechanoidWorker;
using FloatSubMenus;

namespace BelriRen
{
    public class RecipeSelection
    {
        public RecipeDef SelectedRecipe;
        /// <summary>
        /// True when a recipe is chosen without a bill, so the selection describes the bare recipe
        /// rather than an existing bill.
        /// </summary>
        public bool SelectedExaclyRecipe => SelectedRecipe != null && SelectedBill == null;
        public Precept_ThingStyle style;
        public Bill SelectedBill;
        public StatCache statCache;

        /// <summary>
        /// Rebuilt from scratch on every DoCache call and sorted there by how many options each
        /// ingredient has.
        /// </summary>
        public List<IngredientBake> IngredientsCache;
        public float IngredientsSummaryCost;
        public bool? PassSkillRequirements;
        public float AnimationDescrHeight;

        /// <summary>
        /// With no bill, or a bill without an ingredient filter, every def passes, so the
        /// ingredient lists below are only narrowed when a bill actually restricts them.
        /// </summary>
        public bool IsAllowedByBill(ThingDef m) => SelectedBill == null || SelectedBill.ingredientFilter == null || SelectedBill.ingredientFilter.Allows(m);

        public bool ShouldShowGlowIdea;
        public ThingDef material;
        public ThingDef ammo;

        public bool NeedRefresh;

        public Building_WorkTable workTable = null;

        public ThingDef GetMaterialForIcon()
        {
            return material;
        }

        /// <summary>
        /// The material read from the bill's filter overrides the argument, so a selected bill
        /// always decides the material. SelectedRecipe must be set before this is called.
        /// </summary>
        public void DoCache(ThingDef mat)
        {
            if (SelectedBill != null && SelectedBill.ingredientFilter != null)
                mat = TabBillsDrawer.GetMaterialFromBill(SelectedBill);
            material = mat;

            // Both totals are reset because the method rebuilds everything; without this the cost
            // would grow on every refresh.
            IngredientsSummaryCost = 0;
            IngredientsCache = new List<IngredientBake>();

            foreach (IngredientCount ing in SelectedRecipe.ingredients)
            {
                string tip = SelectedRecipe.IngredientValueGetter.BillRequirementsDescription(SelectedRecipe, ing);

                // A fixed ingredient has exactly one def, so its price is exact: that def's price
                // for the required count.
                if (ing.IsFixedIngredient)
                {
                    int requiredCount = ing.CountRequiredOfFor(ing.FixedIngredient, SelectedRecipe, null);
                    IngredientsSummaryCost += Utils.GetPrice(ing.FixedIngredient, requiredCount);
                    IngredientsCache.Add(new IngredientBake(requiredCount, ing.SummaryFor(SelectedRecipe), ing.FixedIngredient.ToTextureAndColor(), ing.FixedIngredient));
                }
                else
                {
                    // With no material chosen, every allowed def is shown as one batch, and the
                    // ingredient is priced at its cheapest option.
                    if (mat == null)
                    {
                        // Drops defs without a usable icon; when the recipe's
                        // fixedIngredientFilter allows anything, keeps only defs it allows and
                        // does not exclude through special filters. The query is lazy, so the
                        // filter runs again on each of the three enumerations below.
                        IEnumerable<ThingDef> allAllowed = ing.filter.AllowedThingDefs.Where(x =>
                        {
                            if (Widgets.GetIconFor(x, null) == BaseContent.BadTex)
                                return false;

                            if (ing.IsFixedIngredient && ing.filter.Allows(x))
                                return true;


                            if (SelectedRecipe.fixedIngredientFilter.AllowedDefCount > 0)
                                return SelectedRecipe.fixedIngredientFilter.Allows(x) && !SelectedRecipe.fixedIngredientFilter.IsAlwaysDisallowedDueToSpecialFilters(x);

                            return true;
                        });

                        // Only bill-allowed defs are priced, using the recipe's generic count for
                        // this ingredient rather than a per-def count.
                        IngredientsSummaryCost += Utils.GetLowPrice(allAllowed.Where(x => IsAllowedByBill(x)).ToList(), (int)ing.CountFor(SelectedRecipe));


                        IngredientBake batch = new IngredientBake();
                        // When non-egg options exist, all egg defs collapse into the first one
                        // met, tinted white. For example, meat plus three egg kinds yields a batch
                        // of meat and one white egg icon.
                        bool hasNonEgg = allAllowed.Any(x => !x.IsEgg);
                        bool eggAdded = false;
                        foreach (ThingDef tdef in allAllowed)
                        {
                            if (IsAllowedByBill(tdef))
                            {
                                int requiredCount = ing.CountRequiredOfFor(tdef, SelectedRecipe, null);
                                var tc = tdef.ToTextureAndColor();
                                if (tdef.IsEgg && hasNonEgg)
                                {
                                    if (eggAdded)
                                        continue;

                                    tc = new TextureAndColor(tc.Texture, Color.white);
                                    eggAdded = true;
                                }
                                batch.Add(requiredCount, tc, tdef);
                            }
                        }
                        // A batch with one entry gets a concrete tip such as "25x Wood" in place
                        // of the generic requirement description.
                        if (batch.Batch.Count == 1)
                            tip = $"{batch.Batch[0].Item1}x {batch.Batch[0].Item3.LabelCap}";
                        batch.tip = tip;
                        IngredientsCache.Add(batch);
                    }
                    else
                    {
                        // With a material chosen, the same filter is applied, but only the def
                        // equal to mat enters the batch and the cost. If mat is not among the
                        // allowed defs, the batch stays empty, no cost is added and the tip stays
                        // the requirement description.
                        IEnumerable<ThingDef> allAllowed = ing.filter.AllowedThingDefs.Where(x =>
                        {
                            if (Widgets.GetIconFor(x, null) == BaseContent.BadTex)
                                return false;

                            if (ing.IsFixedIngredient && ing.filter.Allows(x))
                                return true;


                            if (SelectedRecipe.fixedIngredientFilter.AllowedDefCount > 0)
                                return SelectedRecipe.fixedIngredientFilter.Allows(x) && !SelectedRecipe.fixedIngredientFilter.IsAlwaysDisallowedDueToSpecialFilters(x);

                            return true;
                        });
                        IngredientBake batch = new IngredientBake();
                        foreach (ThingDef tdef in allAllowed)
                        {
                            if (tdef == mat)
                            {
                                int requiredCount = ing.CountRequiredOfFor(tdef, SelectedRecipe, null);
                                var tc = tdef.ToTextureAndColor();
                                batch.Add(requiredCount, tc, tdef);
                                IngredientsSummaryCost += Utils.GetPrice(tdef, requiredCount);
                            }
                        }
                        if (batch.Batch.Count == 1)
                            tip = $"{batch.Batch[0].Item1}x {batch.Batch[0].Item3.LabelCap}";
                        batch.tip = tip;
                        IngredientsCache.Add(batch);
                    }
                }
            }

            // Sorts ascending by option count, so single-def ingredients come before multi-option
            // ones. List.Sort is not stable, so equal-sized batches may change order.
            if (IngredientsCache.Any())
                IngredientsCache.Sort((a, b) => a.Batch.Count.CompareTo(b.Batch.Count));

            // Passes the possibly bill-derived mat on, so the stats match the material shown in
            // the ingredients.
            RefreshStatCache(mat);
        }

        /// <summary>
        /// Uses the first non-fixed ingredient only. When every ingredient is fixed it returns
        /// int.MaxValue, which makes any "available &gt;= required" check in the menus fail.
        /// </summary>
        public int GetCountRequiredOfFor(ThingDef d)
        {
            foreach (var ingredient in SelectedRecipe.ingredients)
            {
                if (!ingredient.IsFixedIngredient)
                    return ingredient.CountRequiredOfFor(d, SelectedRecipe, null);
            }
            return int.MaxValue;
        }

        /// <summary>
        /// statCache is cleared first and stays null when the recipe produces no thing, which
        /// disables the stat-based menus in OpenIdeaMenu.
        /// </summary>
        public void RefreshStatCache(ThingDef mat)
        {
            material = mat;
            statCache = null;
            if (SelectedRecipe.ProducedThingDef != null)
            {
                var producedThingDef = SelectedRecipe.ProducedThingDef;

                // Ammo is chosen only while it is null, so later refreshes keep the ammo picked
                // earlier. For a craftable ranged mechanoid with a weapon, the ammo is looked up
                // for that weapon instead of the mechanoid.
                if (ModIntegration.CombatExtendedActive && ammo == null)
                {
                    var forWeapon = producedThingDef;
                    if (StatRequestWorker.IsCraftableMechanoid(producedThingDef))
                    {
                        var mechStats = StatMechanoidWorker.GetMechStats(producedThingDef);
                        if (mechStats.IsRanged)
                            if (mechStats.Weapon != null)
                                forWeapon = mechStats.Weapon;
                    }
                    if (forWeapon?.IsRangedWeapon == true)
                    {
                        var ammos = CombatExtendedIntegration.GetAmmoDefs(forWeapon);
                        if (!ammos.NullOrEmpty())
                            ammo = ammos.First();
                    }
                }

                // Without a material, the produced thing's default stuff is used for the stats.
                statCache = CacheFor(producedThingDef, material ?? GenStuff.DefaultStuffFor(producedThingDef), ammo);
            }
        }

        /// <summary>
        /// With a bill, material is set before SetMaterialToBill receives this selection, and
        /// DoCache then reads the material back from the bill's filter when one exists.
        /// </summary>
        public void SelectBetterMaterial(ThingDef ingDef)
        {
            if (SelectedBill != null)
            {
                material = ingDef;
                SetMaterialToBill(this, SelectedRecipe, SelectedBill);
                DoCache(ingDef);
            }
            else
            {
                ThingDef prevmat = material;

                // Without a bill, when the setting is on and at most one selection exists, the
                // recipe is selected again with the previous material as the last argument.
                if (Settings.CompareWhenSelectMaterial && Selections.Count <= 1)
                {
                    DoCache(ingDef);
                    TabBillsDrawer.SelectRecipe(SelectedRecipe, style, true, prevmat);
                }
                else
                    DoCache(ingDef);
            }
            // Runs after either path, so comparisons see the freshly rebuilt caches.
            RecipeComparator.TryCompareSelections(true);
        }

        public float StatBarValueWidth = 40f;
        public float AccuracyLabelSize = 10f;
        public float StatLabelSize = 100f;
        public float ApparelCoverageBlockWidth = 20f;
        public float ApparelCoverageBlockHeight = 40f;
        public float ApparelCoverageBlockOffset = 30f;


        public void OpenIngredientMenu(ThingDef ingredient, int count, bool ideaOptions)
        {
            List<FloatMenuOption> floatMenuOptions = new List<FloatMenuOption>();

            floatMenuOptions.Add(new FloatMenuOption("OpenInfoDialog".Translate() + $" ({ingredient.LabelCap})", () =>
            {
                Find.WindowStack.Add(new Dialog_InfoCard(ingredient, null));
            }, MenuOptionPriority.High));

            floatMenuOptions.Add(new FloatMenuOption("FindOnMap".Translate(), () =>
            {
                Thing closestOnMap = Utils.FindClosestOnMap(ingredient);

                if (closestOnMap == null)
                {
                    Messages.Message("NoExistOnCurrentMap".Translate(), MessageTypeDefOf.RejectInput, false);
                    SoundDefOf.Click.PlayOneShotOnCamera();
                    return;
                }

                CameraJumper.TryJumpAndSelect(closestOnMap);
            }, MenuOptionPriority.High));

            // The craft entry is added with a null action, shown but not clickable, when no recipe
            // makes the ingredient or the ingredient is a corpse. Otherwise clicking queues
            // crafting of count units.
            if (StatRequestWorker.ThingCraftableRecipe_any_slow(ingredient) == null || ingredient.IsCorpse)
                floatMenuOptions.Add(new FloatMenuOption("CreateTaskOnAvailableWorkbench".Translate(), null, MenuOptionPriority.High, null, null, 0f, null, null));
            else
                floatMenuOptions.Add(new FloatMenuOption("CreateTaskOnAvailableWorkbench".Translate(), () =>
                {
                    Utils.QueryCraft(ingredient, count);
                }, MenuOptionPriority.High));

            if (floatMenuOptions.Any())
                Find.WindowStack.Add(new FloatMenu(floatMenuOptions));
        }

        /// <summary>
        /// Returns without a menu when the recipe produces no thing. Otherwise it builds a
        /// material-choice submenu and, if stats are cached, two stat-maximizing submenus.
        /// </summary>
        public void OpenIdeaMenu()
        {
            if (SelectedRecipe.ProducedThingDef == null)
                return;

            List<FloatMenuOption> floatMenuOptions = new List<FloatMenuOption>();

            List<FloatMenuOption> overrideMaterialOptions = new List<FloatMenuOption>();
            List<ThingDef> AllMaterials = new List<ThingDef>();
            foreach (var ing in SelectedRecipe.ingredients)
            {
                // Fixed ingredients are skipped because they offer no material choice.
                if (ing.IsFixedIngredient) continue;

                var defsSorted = ing.filter.AllowedThingDefs.Where((ThingDef x) =>
                {
                    if (Widgets.GetIconFor(x, null) == BaseContent.BadTex)
                        return false;

                    if (ing.IsFixedIngredient && ing.filter.Allows(x))
                        return true;

                    if (SelectedRecipe.fixedIngredientFilter.AllowedDefCount > 0)
                        return SelectedRecipe.fixedIngredientFilter.Allows(x) && !SelectedRecipe.fixedIngredientFilter.IsAlwaysDisallowedDueToSpecialFilters(x);

                    return true;
                });
                foreach (var ingDef in defsSorted)
                {
                    // Each other material shows the stack total on LastSelTable's map against the
                    // required count, white when enough and grey otherwise; for example 40
                    // available of 50 required gives a grey "(40/50)". The current material
                    // appears as a non-clickable entry.
                    if (material != ingDef)
                    {
                        int available = LastSelTable.Map.listerThings.ThingsOfDef(ingDef).Sum((Thing t) => t.stackCount);
                        int required = GetCountRequiredOfFor(ingDef);
                        overrideMaterialOptions.Add(new FloatMenuOption(Assets.ColorString(ingDef.LabelCap + $" ({available}/{required})", available >= required ? "ffffff" : "808080"),
                            () => SelectBetterMaterial(ingDef), MenuOptionPriority.High));
                    }
                    else
                        overrideMaterialOptions.Add(new FloatMenuOption(ingDef.LabelCap, null, MenuOptionPriority.High));
                }
                // Every filtered def is collected, the current material included, and a def shared
                // by several ingredients is added more than once.
                AllMaterials.AddRange(defsSorted.ToList());
            }

            if (overrideMaterialOptions.Any())
            {
                floatMenuOptions.Add(new FloatSubMenu("SelectMaterial".Translate(), overrideMaterialOptions, MenuOptionPriority.High));
            }

            if (statCache != null && AllMaterials.Any())
            {
                List<FloatMenuOption> subFromColonyMaterials = new List<FloatMenuOption>();
                List<FloatMenuOption> subFromAnyMaterials = new List<FloatMenuOption>();
                foreach (var stat in statCache.AllStats)
                {
                    // Only bar and text records with a numeric raw value get entries, and each one
                    // adds an entry to both submenus.
                    if (stat is StatRecordBar || stat is StatRecordText)
                    {
                        if (!float.IsNaN(stat.valueRaw))
                        {
                            subFromColonyMaterials.Add(new FloatMenuOption("StatMaximize".Translate(stat.label),
                                () =>
                                {
                                    // Stock is counted when the option is clicked, so only
                                    // materials with at least the required amount on the map at
                                    // that moment are candidates.
                                    var ingredients = AllMaterials.ToList().Where(x => LastSelTable.Map.listerThings.ThingsOfDef(x).Sum((Thing t) => t.stackCount) >= GetCountRequiredOfFor(x));
                                    ThingDef betterMaterial = StatCache.QueryMaximize(SelectedRecipe.ProducedThingDef, ingredients.ToList(), stat.category, stat.label, stat.valueRaw);
                                    // When the query finds nothing, or only the current material,
                                    // the player gets a rejection message and click sound instead
                                    // of a change.
                                    if (betterMaterial != null && betterMaterial != material)
                                        SelectBetterMaterial(betterMaterial);
                                    else
                                    {
                                        Messages.Message("SearchBetterMaterialFail".Translate(), MessageTypeDefOf.RejectInput, false);
                                        SoundDefOf.Click.PlayOneShotOnCamera();
                                    }
                                }, MenuOptionPriority.High));

                            subFromAnyMaterials.Add(new FloatMenuOption("StatMaximize".Translate(stat.label),
                                () =>
                                {
                                    var ingredients = AllMaterials;
                                    ThingDef betterMaterial = StatCache.QueryMaximize(SelectedRecipe.ProducedThingDef, ingredients, stat.category, stat.label, stat.valueRaw);
                                    if (betterMaterial != null && betterMaterial != material)
                                        SelectBetterMaterial(betterMaterial);
                                    else
                                    {
                                        Messages.Message("SearchBetterMaterialFail".Translate(), MessageTypeDefOf.RejectInput, false);
                                        SoundDefOf.Click.PlayOneShotOnCamera();
                                    }
                                }, MenuOptionPriority.High));
                        }
                    }
                }

                if (subFromAnyMaterials.Any())
                    floatMenuOptions.Add(new FloatSubMenu("MaximizeFromAnyMaterial".Translate(), subFromAnyMaterials, MenuOptionPriority.High));

                if (subFromColonyMaterials.Any())
                    floatMenuOptions.Add(new FloatSubMenu("MaximizeFromColonyMaterials".Translate(), subFromColonyMaterials, MenuOptionPriority.High));
            }

            // The menu opens only if at least one submenu was built; with no variable ingredients
            // and no usable stats nothing is shown.
            if (floatMenuOptions.Any())
            {
                Find.WindowStack.Add(new FloatMenu(floatMenuOptions));
                GlowDrawer.ShowedTimes = 3;
            }
        }

        /// <summary>
        /// Adds the possible outputs into outProducts, whose set semantics drop duplicates; does
        /// nothing when the recipe has no special products. A corpse is resolved to its source def
        /// first, so butchery reads the race's products, meat and leather.
        /// </summary>
        public static void GetDistinctProductsFromIngredients(RecipeDef recipe, IEnumerable<ThingDef> ingredients, HashSet<ThingDef> outProducts)
        {
            if (recipe.specialProducts.NullOrEmpty()) return;
            foreach (var product in recipe.specialProducts)
            {
                foreach (var ingredient in ingredients)
                {
                    ThingDef td = ingredient;
                    if (td.IsCorpse && td.ingestible?.sourceDef != null)
                        td = td.ingestible.sourceDef;

                    switch (product)
                    {
                        case SpecialProductType.Butchery:
                            {
                                if (!td.butcherProducts.NullOrEmpty())
                                    foreach (var butcherProduct in td.butcherProducts)
                                        outProducts.Add(butcherProduct.thingDef);

                                if (td.race?.meatDef != null)
                                    outProducts.Add(td.race.meatDef);

                                if (td.race?.leatherDef != null)
                                    outProducts.Add(td.race.leatherDef);
                                break;
                            }
                        case SpecialProductType.Smelted:
                            {
                                // A cost entry counts only if it is not intricate and a quarter of
                                // its count rounds above zero: count 3 gives 0.75, which rounds to
                                // 1 and is kept, while count 2 gives 0.5, which Mathf.Round takes
                                // to 0 and drops.
                                if (!td.CostList.NullOrEmpty())
                                    foreach (var cost in td.CostList)
                                        if (!cost.thingDef.intricate && Mathf.Round(cost.count * 0.25f) > 0)
                                            outProducts.Add(cost.thingDef);

                                if (!td.smeltProducts.NullOrEmpty())
                                    foreach (var smeltProduct in td.smeltProducts)
                                        outProducts.Add(smeltProduct.thingDef);
                                break;
                            }
                    }
                }
            }
        }
    }
}
