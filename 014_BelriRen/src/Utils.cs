/*
 * Static helpers for a bills tab: they reshape bar fill values, price recipes and things, list a
 * work table's recipes and their ideology-building variants, queue or insert bills, and find
 * things on the map of the last selected table. Several of them read TabBillsDrawer.LastSelTable,
 * so they return nothing or do nothing until a table with a map has been selected. The reflection
 * helpers resolve types, fields, properties and methods by name and give null or default instead
 * of throwing when a name is not found.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BelriRen
{
    public class Utils
    {
        /// <summary>
        /// One third, computed as a float and then widened to double.
        /// </summary>
        public static readonly double LogFactor = 1f / 3;

        /// <summary>
        /// True only while dev mode is on and a game is actually being played, not at the main
        /// menu.
        /// </summary>
        public static bool InDevMode => Prefs.DevMode && Current.ProgramState == ProgramState.Playing;

        /// <summary>
        /// Maps x through a cubic Bezier with control points (0,0), (0,0.5), (1,0.5) and (1,1): it
        /// solves for the t whose curve X equals x, then returns that t's curve Y. For example
        /// x=0.5 gives bezierX(0.5)=0.5 at once, and bezierY(0.5)=0.1875+0.1875+0.125=0.5. Values
        /// at or below 0 and at or above 1 are clamped, and the whole mapping is skipped when the
        /// setting is off.
        /// </summary>
        public static float ToNonLinear(float x, float min, float max)
        {
            if (!Settings.UseNonLinearBars) return x;
            const double x1 = 0;
            const double y1 = 0.5d;
            const double x2 = 1;
            const double y2 = 0.5d;

            double bezierX(double t) => 3 * (1 - t) * (1 - t) * t * x1 + 3 * (1 - t) * t * t * x2 + t * t * t;
            double bezierXDerivative(double t) => 3 * (1 - t) * (1 - t) * x1 + 6 * (1 - t) * t * (x2 - x1) + 3 * t * t * (1 - x2);
            double bezierY(double t) => 3 * (1 - t) * (1 - t) * t * y1 + 3 * (1 - t) * t * t * y2 + t * t * t;

            // Newton's method that starts at t=x and runs at most 20 steps. It stops early once
            // the error or the slope falls under 1e-6, and it clamps t to [0,1] so that a large
            // step cannot leave the curve.
            double solveT(double xTarget)
            {
                double t = xTarget;
                const double epsilon = 1e-6;
                const int maxIterations = 20;
                for (int i = 0; i < maxIterations; i++)
                {
                    double xT = bezierX(t);
                    double dx = xT - xTarget;
                    if (Math.Abs(dx) < epsilon) break;
                    double dxT = bezierXDerivative(t);
                    if (Math.Abs(dxT) < epsilon) break;
                    t = t - dx / dxT;
                    if (t < 0) t = 0;
                    else if (t > 1) t = 1;
                }
                return t;
            }

            if (x <= 0) return 0f;
            if (x >= 1) return 1f;

            return (float)bezierY(solveT(x));
        }

        public static float GetPrice(ThingDef td, int cnt = 1)
        {
            // The sale value is the base market value times the count, scaled by the def's
            // SellPriceFactor stat.
            var sellPriceFactor = td.GetStatValueAbstract(StatDefOf.SellPriceFactor);
            return td.BaseMarketValue * cnt * sellPriceFactor;
        }

        /// <summary>
        /// If pricing with the stuff material throws, the whole calculation is rerun without a
        /// material.
        /// </summary>
        public static float GetPrice(RecipeDef recipe, ThingDef material, ref float minimalSellPriceFactor, bool applyFactor)
        {
            try
            {
                return GetPriceInternal(recipe, material, ref minimalSellPriceFactor, applyFactor);
            }
            catch
            {
                return GetPriceInternal(recipe, null, ref minimalSellPriceFactor, applyFactor);
            }
        }

        /// <summary>
        /// Sums each product's MarketValue, multiplied by its SellPriceFactor only when applyFactor
        /// is set. The smallest factor is reported through the ref argument. It is reset to
        /// float.MaxValue only when products exist, and it stays at that value if no product has a
        /// thingDef. A null products list returns 0 and leaves the ref value as it was.
        /// </summary>
        public static float GetPriceInternal(RecipeDef recipe, ThingDef material, ref float minimalSellPriceFactor, bool applyFactor)
        {
            if (recipe.products != null)
            {
                minimalSellPriceFactor = float.MaxValue;
                float totalValue = 0f;
                foreach (ThingDefCountClass product in recipe.products)
                {
                    if (product.thingDef != null)
                    {
                        var sellPriceFactor = product.thingDef.GetStatValueAbstract(StatDefOf.SellPriceFactor, material);
                        if (sellPriceFactor < minimalSellPriceFactor)
                            minimalSellPriceFactor = sellPriceFactor;

                        totalValue += product.thingDef.GetStatValueAbstract(StatDefOf.MarketValue, material) * (applyFactor ? sellPriceFactor : 1);
                    }
                }
                return totalValue;
            }
            return 0f;
        }

        /// <summary>
        /// Returns cnt times the cheapest BaseMarketValue in the list. An empty list leaves
        /// float.MaxValue as the base.
        /// </summary>
        public static float GetLowPrice(List<ThingDef> tds, int cnt = 1)
        {
            var lowestValue = float.MaxValue;
            foreach (var td in tds)
            {
                if (td.BaseMarketValue < lowestValue)
                    lowestValue = td.BaseMarketValue;
            }
            return cnt * lowestValue;
        }

        /// <summary>
        /// Each recipe that is usable now gets one plain entry. It also gets one entry for every
        /// precept building, in any of the player faction's ideologies, whose ThingDef is the
        /// recipe's product, labelled with that building's name. Prototype entries from the
        /// Research Reinvented integration are appended last.
        /// </summary>
        public static List<RecipeHolder> GetAvailableRecipes(Building_WorkTable SelTable)
        {
            var result = new List<RecipeHolder>();
            for (int i = 0; i < SelTable.def.AllRecipes.Count; i++)
            {
                if (SelTable.def.AllRecipes[i].AvailableNow && SelTable.def.AllRecipes[i].AvailableOnNow(SelTable))
                {
                    var recipe = SelTable.def.AllRecipes[i];
                    result.Add(new RecipeHolder(recipe.LabelCap, recipe, null));
                    foreach (var ideo in Faction.OfPlayer.ideos.AllIdeos)
                    {
                        foreach (var pre in ideo.cachedPossibleBuildings)
                        {
                            if (pre.ThingDef == recipe.ProducedThingDef)
                            {
                                var label = "RecipeMake".Translate(pre.LabelCap).CapitalizeFirst();
                                result.Add(new RecipeHolder(label, recipe, pre));
                            }
                        }
                    }
                }
            }
            ResearchReinventedIntegration.AddPrototypes(SelTable, result);
            return result;
        }

        public static Type ReflectType(Assembly ass, string className)
        {
            return ass.GetType(className);
        }

        public static FieldInfo ReflectField(Assembly ass, string className, string fieldName,
            BindingFlags bf = BindingFlags.Instance | BindingFlags.Public)
        {
            var type = ReflectType(ass, className);
            if (type == null) return null;
            return type.GetField(fieldName, bf);
        }

        public static FieldInfo ReflectField(Assembly ass, Type type, string fieldName,
            BindingFlags bf = BindingFlags.Instance | BindingFlags.Public)
        {
            if (type == null) return null;
            return type.GetField(fieldName, bf);
        }

        public static T ReflectValue<T>(Assembly ass, string className, string fieldName, object instance,
            BindingFlags bf = BindingFlags.Instance | BindingFlags.Public)
        {
            var fi = ReflectField(ass, className, fieldName, bf);
            if (fi == null) return default;
            return (T)fi.GetValue(instance);
        }

        public static T ReflectPropertyValue<T>(Assembly ass, string className, string propertyName,
            BindingFlags bf = BindingFlags.Instance | BindingFlags.Public)
        {
            var type = ReflectType(ass, className);
            if (type == null) return default;
            var pi = type.GetProperty(propertyName, bf);
            if (pi == null) return default;
            // An instance property is read from a freshly created object, so the type needs a
            // public parameterless constructor.
            return (T)pi.GetValue(bf.HasFlag(BindingFlags.Static) ? null : Activator.CreateInstance(type));
        }

        public static MethodInfo ReflectMethod(Assembly ass, string className, string methodName,
            Type[] parameterTypes = null, BindingFlags bf = BindingFlags.Instance | BindingFlags.Public)
        {
            var type = ReflectType(ass, className);
            if (type == null) return null;

            // 明确指定参数类型，方便重载
            if (parameterTypes != null)
            {
                // Passing the exact parameter types picks one overload.
                return type.GetMethod(methodName, bf, null, parameterTypes, null);
            }
            else
            {
                // 退回旧逻辑，支持无参或只按名字找
                return type.GetMethod(methodName, bf);
            }
        }

        public static object InvokeMethod(Assembly ass, string className, string methodName, object instance,
            object[] parameters = null, BindingFlags bf = BindingFlags.Instance | BindingFlags.Public)
        {
            // The lookup types are taken from the runtime types of the arguments, with a null
            // argument counted as object. When there are no arguments, EmptyTypes is used, so only
            // a parameterless overload matches. A method that is not found returns null without
            // invoking anything.
            var paramTypes = parameters?.Select(p => p?.GetType() ?? typeof(object)).ToArray() ?? Type.EmptyTypes;
            var method = ReflectMethod(ass, className, methodName, paramTypes, bf);
            if (method == null) return null;
            return method.Invoke(instance, parameters);
        }

        /// <summary>
        /// Lets act append a bill and have it land at position index. Every bill past index is
        /// popped off the end, act runs, and then the popped bills go back in their first order.
        /// With five bills and index 2, bills 4, 3 and 2 are popped, the new bill becomes the
        /// third, and 2, 3 and 4 follow it.
        /// </summary>
        public static void InsertBillBizarre(Building_WorkTable workTable, Action act, int index)
        {
            List<Bill> poppedBills = new List<Bill>();
            for (int i = workTable.billStack.Bills.Count; i > index; i--)
            {
                poppedBills.Add(workTable.billStack.Bills.Pop());
            }

            act.Invoke();

            for (int i = poppedBills.Count - 1; i >= 0; i--)
            {
                workTable.billStack.Bills.Add(poppedBills[i]);
            }

            TabBillsDrawer.shouldRefreshFilter = true;
        }

        /// <summary>
        /// Refuses with a dialog when a Biotech mechanitor recipe has no mechanitor colonist, or
        /// when no free colonist meets the skill requirements. Only a Building_WorkTable actually
        /// receives the bill.
        /// </summary>
        public static void TryAddBillToQueue(ThingWithComps workbench, RecipeDef recipe, int count, Map map)
        {
            if (ModsConfig.BiotechActive && recipe.mechanitorOnlyRecipe && !map.mapPawns.FreeColonists.Any(MechanitorUtility.IsMechanitor))
            {
                Find.WindowStack.Add(new Dialog_MessageBox("RecipeRequiresMechanitor".Translate(recipe.LabelCap)));
            }
            else if (!map.mapPawns.FreeColonists.Any((Pawn col) => recipe.PawnSatisfiesSkillRequirements(col)))
            {
                Bill.CreateNoPawnsWithSkillDialog(recipe);
            }
            else
            {
                if (workbench is Building_WorkTable btable)
                {
                    // The filter refresh and the scroll decision are flagged before the bill is
                    // added, and only for the table the tab is showing.
                    if (workbench == TabBillsDrawer.LastSelTable)
                    {
                        TabBillsDrawer.shouldRefreshFilter = true;
                        TabBillsDrawer.DoAutomaticScrollDecision(true);
                    }

                    var bill = recipe.MakeNewBill();
                    btable.billStack.AddBill(bill);
                    if (recipe.conceptLearned != null)
                    {
                        PlayerKnowledgeDatabase.KnowledgeDemonstrated(recipe.conceptLearned, KnowledgeAmount.Total);
                    }

                    if (bill is Bill_Production prod)
                    {
                        // The requested item count is turned into a count of runs using the first
                        // product's yield. Asking for 10 items with 4 per run gives ceil(2.5)=3
                        // runs.
                        var itemCountPerRun = recipe.products[0].count;
                        count = Mathf.CeilToInt((float)count / itemCountPerRun);

                        prod.repeatMode = BillRepeatModeDefOf.RepeatCount;
                        prod.repeatCount = count;
                    }
                }
            }
        }

        /// <summary>
        /// Goes through every recipe that can make the item, and through each def that can run that
        /// recipe. At the first one that has an instance on the selected table's map, the camera
        /// jumps to it, selects it and queues the bill there. If none is found, a rejection message
        /// and a click sound are played.
        /// </summary>
        public static void QueryCraft(ThingDef item, int count = 1)
        {
            if (TabBillsDrawer.LastSelTable?.Map == null)
                return;
            var recipes = StatRequestWorker.ThingCraftableRecipe_all_slow(item, false);
            foreach (var recipe in recipes)
            {
                foreach (var td in recipe.AllRecipeUsers)
                {
                    var closest = Utils.FindClosestOnMap(td);
                    if (closest != null)
                    {
                        if (closest is ThingWithComps tcs)
                        {
                            CameraJumper.TryJumpAndSelect(closest);
                            TryAddBillToQueue(tcs, recipe, count, TabBillsDrawer.LastSelTable.Map);
                            return;
                        }
                    }
                }
            }

            Messages.Message(Translator.Translate("NoExistOnCurrentMap"), MessageTypeDefOf.RejectInput, false);
            SoundDefOf.Click.PlayOneShotOnCamera();
        }

        public static bool AvailableOnMap(Map map, ThingDef item, int count)
        {
            // A map without free colonists counts as having the items available, because there is
            // no pawn to check reachability for.
            var pawn = map.mapPawns.FreeColonists.FirstOrDefault();
            if (pawn == null) return true;
            return map.itemAvailability.ThingsAvailableAnywhere(item, count, pawn);
        }

        public static Thing FindClosestOnMap(ThingDef item, IntVec3 pos)
        {
            // Searches only the map of the last selected table, measuring distance from pos.
            if (TabBillsDrawer.LastSelTable?.Map == null) return null;
            return GenClosest.ClosestThing_Global(pos, TabBillsDrawer.LastSelTable.Map.listerThings.ThingsMatching(ThingRequest.ForDef(item)));
        }

        public static Thing FindClosestOnMap(ThingDef item)
        {
            if (TabBillsDrawer.LastSelTable?.Map == null) return null;
            // Same search, measured from the last selected table's own position.
            return GenClosest.ClosestThing_Global(TabBillsDrawer.LastSelTable.Position, TabBillsDrawer.LastSelTable.Map.listerThings.ThingsMatching(ThingRequest.ForDef(item)));
        }

        public static bool IsRecipeLearned(RecipeDef recipe)
        {
            if (recipe == null) return false;
            // A recipe with no research prerequisite counts as learned.
            return recipe.researchPrerequisite == null || recipe.researchPrerequisite.IsFinished;
        }

        public static bool IsRecipeLearned(ThingDef thingDef)
        {
            // Thing defs always count as learned.
            return true;
        }
    }


}
