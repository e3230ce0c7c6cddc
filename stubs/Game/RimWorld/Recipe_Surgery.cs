// Stand-in for the host game's surgery recipe worker (Recipe_Surgery).
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class Recipe_Surgery : RecipeWorker
    {
        /// <summary>True when the surgery fails: a roll against the recipe's success chance.</summary>
        protected bool CheckSurgeryFail(Pawn pawn, Pawn billDoer, List<Thing> ingredients, BodyPartRecord part, Bill bill) =>
            !Rand.Chance(recipe.surgerySuccessChance);
    }
}
