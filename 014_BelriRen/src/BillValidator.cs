/*
 * Decides whether a bill can currently be worked. CanExecuteBill runs a fixed chain of checks for
 * one pawn and returns at the first failure with a readable reason and a list of missing
 * ingredient defs. CanAnyOneExecuteBill runs that chain over the map's player pawns until one
 * succeeds, and scans ingredients only for the first pawn it tries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.AI;
using RimWorld;

namespace BelriRen
{
    public static class BillValidator
    {
        /// <summary>
        /// Only the first pawn is checked with ingredient scanning, since the flag turns true after
        /// the first call; if that pawn fails an earlier check, no ingredient scan happens at all.
        /// Example: pawns A and B, A drafted, so A fails with an empty list, B is checked without
        /// ingredients and passes, giving (true, null). No pawns gives (false, null).
        /// </summary>
        public static (bool canExecute, List<ThingDef> missingIngredients) CanAnyOneExecuteBill(Bill bill, Map m)
        {
            var availablePawns = m.PlayerPawnsForStoryteller;
            bool ignoreMissingIngredientsPending = false;
            foreach (Pawn pawn in availablePawns)
            {
                (bool result, string reason, List<ThingDef> missingIngredients) = BillValidator.CanExecuteBill(bill, pawn, !ignoreMissingIngredientsPending);
                ignoreMissingIngredientsPending = true;
                if (missingIngredients.Any()){ return (false, missingIngredients); }
                if (result){ return (true, null); }
            }
            return (false, null);
        }

        public static (bool isValid, string reason, List<ThingDef> missingIngredients) CanExecuteBill(
        Bill bill, Pawn pawn, bool checkMissingIngredients)
        {
            // The list is always non-null on return, which lets CanAnyOneExecuteBill call Any() on
            // it directly.
            List<ThingDef> missingIngredients = new List<ThingDef>();

            if (bill == null || pawn == null)
                return (false, "Invalid bill or pawn", missingIngredients);

            if (pawn.Drafted)
                return (false, "Cannot work while drafted", missingIngredients);

            // Picks the first WorkTypeDef whose relevantSkills contain the recipe's workSkill, so
            // DefDatabase order decides when several match; a workSkill that no work type lists
            // fails here.
            var workType = DefDatabase<WorkTypeDef>.AllDefs.FirstOrDefault(w => w.relevantSkills != null && w.relevantSkills.Contains(bill.recipe.workSkill));
                
            if (workType == null)
                return (false, "No work type defined for recipe", missingIngredients);

            // Priority 0 means the pawn will not do this work; the reason string separates a work
            // type the pawn is incapable of from one simply not assigned.
            if (pawn.workSettings.GetPriority(workType) == 0)
            {
                if (pawn.WorkTypeIsDisabled(workType))
                    return (false, $"Work type {workType.gerundLabel} is disabled", missingIngredients);
                else
                    return (false, $"Not assigned to work type {workType.gerundLabel}", missingIngredients);
            }

            if (workType.relevantSkills != null)
            {
                foreach (var skill in workType.relevantSkills)
                {
                    if (skill.IsDisabled(pawn.story.DisabledWorkTagsBackstoryAndTraits, pawn.GetDisabledWorkTypes(false)))
                        return (false, $"Required skill {skill.label} is disabled", missingIngredients);
                }
            }

            if (pawn.WorkTagIsDisabled(workType.workTags))
                return (false, "Work tags disabled", missingIngredients);

            // Bills whose giver is not a Building_WorkTable, or that have no billStack, fail here.
            var workTable = bill.billStack?.billGiver as Building_WorkTable;
            if (workTable == null)
                return (false, "No work table available", missingIngredients);

            if (workTable.IsForbidden(pawn))
                return (false, $"Work table {workTable.Label} is forbidden", missingIngredients);
            
            if (!pawn.CanReach(workTable, PathEndMode.InteractionCell, Danger.Deadly, false, false))
                return (false, "Cannot reach work table", missingIngredients);
            
            if (!workTable.CurrentlyUsableForBills())
                return (false, "Work table is not usable", missingIngredients);
            
            // Passes when any single requirement is met; the failure message names only the first
            // requirement. Example: Crafting 6 and Intellectual 4, pawn has Intellectual 5, so the
            // bill passes.
            if (bill.recipe.skillRequirements != null && bill.recipe.skillRequirements.Count > 0)
            {
                bool skillSatisfied = false;
                foreach (var skillReq in bill.recipe.skillRequirements)
                {
                    if (skillReq.PawnSatisfies(pawn))
                    {
                        skillSatisfied = true;
                        break;
                    }
                }
                if (!skillSatisfied)
                {
                    var firstSkillReq = bill.recipe.skillRequirements.First();
                    return (false, $"Insufficient {firstSkillReq.skill.label} skill (requires {firstSkillReq.minLevel})", missingIngredients);
                }
            }

            if (checkMissingIngredients && bill.recipe.ingredients != null && bill.recipe.ingredients.Count > 0)
            {
                foreach (var ingredient in bill.recipe.ingredients)
                {
                    float totalAvailable = 0;
                    bool canReachAny = false;
                    // Sums stack counts of things that are not forbidden and that the pawn can
                    // reach, over every def the ingredient filter allows.
                    foreach (var allowedDef in ingredient.filter.AllowedThingDefs)
                    {
                        var availableCount = pawn.Map.listerThings.ThingsOfDef(allowedDef).ToList().Where(t => !t.IsForbidden(pawn) && pawn.CanReach(t, PathEndMode.ClosestTouch, Danger.Deadly, false, false)).Sum(t => t.stackCount);
                        
                        totalAvailable += availableCount;
                        if (availableCount > 0) { canReachAny = true; }
                        
                    }

                    // Because canReachAny turns true whenever a reachable count is above zero, an
                    // ingredient is marked missing only when nothing usable is reachable. Example:
                    // needs 50, 10 reachable, so it is not missing.
                    if (totalAvailable < ingredient.GetBaseCount() && !canReachAny)
                    {
                        // The first allowed def stands for the whole ingredient in the list, added
                        // once even if several ingredients share it.
                        var primaryDef = ingredient.filter.AllowedThingDefs.FirstOrDefault();
                        if (primaryDef != null && !missingIngredients.Contains(primaryDef))
                            missingIngredients.Add(primaryDef);
                    }
                }

                if (missingIngredients.Count > 0)
                {
                    string missingList = string.Join(", ", missingIngredients.Select(def => def.label));
                    return (false, $"Missing ingredients: {missingList}", missingIngredients);
                }
            }
            
            // Checked after the ingredient scan, so a suspended bill with missing ingredients
            // reports the ingredients.
            if (bill.suspended)
                return (false, "Bill is suspended", missingIngredients);

            if (bill is Bill_Production productionBill)
            {
                if (productionBill.repeatMode == BillRepeatModeDefOf.RepeatCount && productionBill.repeatCount <= 0)
                    return (false, "Bill repeat count is zero", missingIngredients);

                // Compares the map's resource count of the first product with targetCount.
                // Example: target 10, 10 in stock, so it fails.
                if (productionBill.repeatMode == BillRepeatModeDefOf.TargetCount && productionBill.recipe.products != null && productionBill.recipe.products.Count > 0)
                {
                    var product = productionBill.recipe.products.First();
                    var currentCount = productionBill.Map.resourceCounter.GetCount(product.thingDef);
                    if (currentCount >= productionBill.targetCount)
                        return (false, "Target count already reached", missingIngredients);
                }
            }

            // Success carries an empty reason and an empty list.
            return (true, string.Empty, missingIngredients);
        }
    }
}
