// Stand-in for the host game's bills (Bill, Bill_Production, BillStack, IBillGiver, BillRepeatModeDef/DefOf, BillUtility).
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public interface IBillGiver
    {
        Map Map { get; }
        BillStack BillStack { get; }
    }

    public abstract partial class Bill : IExposable
    {
        public RecipeDef recipe;
        public BillStack billStack;
        public Precept_ThingStyle precept;
        public ThingFilter ingredientFilter;
        public bool suspended;
        public Bill() { }
        public Bill(RecipeDef recipe, Precept_ThingStyle precept = null)
        {
            this.recipe = recipe;
            this.precept = precept;
            ingredientFilter = new ThingFilter();
            // Here the filter allows every def that a non-fixed ingredient's filter allows,
            // whereas the host game's bill starts it as a copy of the recipe's default ingredient
            // filter.
            foreach (IngredientCount ing in recipe.ingredients)
                if (!ing.IsFixedIngredient) foreach (ThingDef d in ing.filter.AllowedThingDefs) ingredientFilter.SetAllow(d, true);
        }
        public virtual string Label => recipe.label;
        public string LabelCap => Label.CapitalizeFirst();
        public Map Map => billStack?.billGiver?.Map;
        /// <summary>A fixed ingredient of the recipe, or a thing both the recipe's fixed filter and this bill's filter allow.</summary>
        public bool IsFixedOrAllowedIngredient(Thing thing) =>
            recipe.ingredients.Exists(i => i.IsFixedIngredient && i.filter.Allows(thing)) || recipe.fixedIngredientFilter.Allows(thing) && ingredientFilter.Allows(thing);
        public static void CreateNoPawnsWithSkillDialog(RecipeDef recipe) => Find.WindowStack.Add(new Dialog_MessageBox("RecipeRequiresSkills".Translate(recipe.LabelCap)));
        /// <summary>
        /// This stub saves only the recipe and the suspended flag, and Bill_Production adds no
        /// override, so repeat mode and counts are lost too; the host game's bills also save their
        /// ingredient filter and production settings.
        /// </summary>
        public virtual void ExposeData() { Scribe_Defs.Look(ref recipe, "recipe"); Scribe_Values.Look(ref suspended, "suspended"); }
        public override string ToString() => GetType().Name + "_" + recipe?.defName;
    }

    public partial class Bill_Production : Bill
    {
        public BillRepeatModeDef repeatMode = BillRepeatModeDefOf.RepeatCount;
        public int repeatCount = 1;
        public int targetCount = 10;
        public bool includeEquipped;
        public bool limitToAllowedStuff;
        public QualityRange qualityRange = QualityRange.All;
        public FloatRange hpRange = FloatRange.ZeroToOne;
        public Bill_Production() { }
        public Bill_Production(RecipeDef recipe, Precept_ThingStyle precept = null) : base(recipe, precept) { }
        /// <summary>The host's row of this bill in the bills list.</summary>
        public void DoInterface(float x, float y, float width, float height, Color baseColor) => Widgets.Label(new Rect(x, y, width, height), LabelCap);
    }

    public partial class BillStack : IEnumerable<Bill>
    {
        public IBillGiver billGiver;
        private readonly List<Bill> bills = new List<Bill>();
        public BillStack(IBillGiver giver) { billGiver = giver; }
        public List<Bill> Bills => bills;
        public int Count => bills.Count;
        public Bill this[int index] => bills[index];
        public void AddBill(Bill bill) { bill.billStack = this; bills.Add(bill); }
        public void Delete(Bill bill) { bills.Remove(bill); }
        public void Clear() => bills.Clear();
        public IEnumerator<Bill> GetEnumerator() => bills.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => bills.GetEnumerator();
    }

    public partial class BillRepeatModeDef : Def { }

    [DefOf]
    public static partial class BillRepeatModeDefOf
    {
        public static BillRepeatModeDef RepeatCount;
        public static BillRepeatModeDef TargetCount;
    }

    public static partial class BillUtility
    {
        public static List<Bill> Clipboard;
        public static Bill MakeNewBill(this RecipeDef recipe, Precept_ThingStyle precept = null) => recipe.MakeNewBill(precept);
    }

    public struct QualityRange
    {
        public QualityCategory min, max;
        public QualityRange(QualityCategory min, QualityCategory max) { this.min = min; this.max = max; }
        public static QualityRange All => new QualityRange(QualityCategory.Awful, QualityCategory.Legendary);
    }

    public enum QualityCategory : byte { Awful, Poor, Normal, Good, Excellent, Masterwork, Legendary }
}
