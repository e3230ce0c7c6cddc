// Stand-in for the host game's recipes (RecipeDef, RecipeWorker): the def makes its worker class with the recipe set, lists its ingredients and products.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public partial class RecipeDef : Def
    {
        public Type workerClass = typeof(RecipeWorker);
        public List<IngredientCount> ingredients = new List<IngredientCount>();
        public List<ThingDefCountClass> products = new List<ThingDefCountClass>();
        public List<SpecialProductType> specialProducts;
        public ThingFilter fixedIngredientFilter = new ThingFilter();
        public List<ThingDef> recipeUsers;
        public ResearchProjectDef researchPrerequisite;
        public List<ResearchProjectDef> researchPrerequisites;
        public ThingDef unfinishedThingDef;
        public bool UsesUnfinishedThing => unfinishedThingDef != null;
        public HediffDef addsHediff;
        public SkillDef workSkill;
        public List<SkillRequirement> skillRequirements;
        public bool mechanitorOnlyRecipe;
        public bool isSurgery;
        public ConceptDef conceptLearned;
        private IngredientValueGetter ingredientValueGetterInt;
        public IngredientValueGetter IngredientValueGetter => ingredientValueGetterInt ??= new IngredientValueGetter_Volume();
        /// <summary>The single product of the recipe, or null when it makes none or several.</summary>
        public ThingDef ProducedThingDef => products != null && products.Count == 1 ? products[0].thingDef : null;
        /// <summary>
        /// Only researchPrerequisite is checked here; RimWorld also needs every project in
        /// researchPrerequisites finished.
        /// </summary>
        public bool AvailableNow => researchPrerequisite == null || researchPrerequisite.IsFinished;
        public bool AvailableOnNow(Thing thing, BodyPartRecord part = null) => Worker.AvailableOnNow(thing, part);
        public bool IsSurgery => isSurgery;
        /// <summary>The benches listing this recipe, and those this recipe names as its users.</summary>
        public List<ThingDef> AllRecipeUsers => DefDatabase<ThingDef>.AllDefs.Where(d => d.recipes != null && d.recipes.Contains(this) || recipeUsers != null && recipeUsers.Contains(d)).ToList();
        public bool PawnSatisfiesSkillRequirements(Pawn pawn) => skillRequirements == null || skillRequirements.All(r => r.PawnSatisfies(pawn));
        /// <summary>
        /// Always a plain Bill_Production here; RimWorld makes a Bill_ProductionWithUft when the
        /// recipe uses an unfinished thing.
        /// </summary>
        public Bill MakeNewBill(Precept_ThingStyle precept = null) => new Bill_Production(this, precept);
        public bool IsIngredient(ThingDef th) => ingredients.Any(i => i.filter.Allows(th));
        /// <summary>Chance that a surgery of this recipe succeeds.</summary>
        public float surgerySuccessChance = 1f;
        private RecipeWorker workerInt;
        public RecipeWorker Worker
        {
            get
            {
                if (workerInt == null) { workerInt = (RecipeWorker)Activator.CreateInstance(workerClass); workerInt.recipe = this; }
                return workerInt;
            }
        }
    }

    public partial class RecipeWorker
    {
        public RecipeDef recipe;
        public virtual bool AvailableOnNow(Thing thing, BodyPartRecord part = null) => true;
        public virtual IEnumerable<BodyPartRecord> GetPartsToApplyOn(Pawn pawn, RecipeDef recipe) { yield break; }
        public virtual void ApplyOnPawn(Pawn pawn, BodyPartRecord part, Pawn billDoer, List<Thing> ingredients, Bill bill) { }
        public virtual void ConsumeIngredient(Thing ingredient, RecipeDef recipe, Map map) => ingredient.Destroy();
    }
}
