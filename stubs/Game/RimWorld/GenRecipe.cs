// Stand-in for the host game's recipe products (GenRecipe.MakeRecipeProducts): the recipe's listed products, made fresh.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public static partial class GenRecipe
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Thing> MakeRecipeProducts(RecipeDef recipeDef, Pawn worker, List<Thing> ingredients)
        {
            List<Thing> made = new List<Thing>();
            foreach (ThingDefCountClass p in recipeDef.products)
            {
                Thing t = ThingMaker.MakeThing(p.thingDef);
                t.stackCount = p.count;
                made.Add(t);
            }
            return made;
        }
    }
}
