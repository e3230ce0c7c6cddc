/*
 * Links to an external mod assembly by reflection. PostPatch loads the assembly, clears the active
 * flag when it is missing, and looks up a public static method. IsAvailableOnlyForPrototyping
 * calls that method and returns false when it was not found. AddPrototypes uses the check to add
 * prototype recipe entries for a work table, so PostPatch must run first.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Verse;
using RimWorld;
using Verse.Sound;
using Verse.AI;
using Verse.AI.Group;
using UnityEngine.SocialPlatforms;
using UnityEngine.Assertions.Must;

namespace BelriRen
{
    public class ResearchReinventedIntegration
    {
        public static Assembly RRAssembly = null;
        public static MethodInfo IsAvailableOnlyForPrototypingMI = null;

        public static void PostPatch()
        {
            RRAssembly = ModIntegration.TryGetExternalAssembly("petetimessix.researchreinvented", "ResearchReinvented");

            if (RRAssembly == null)
            {
                ModIntegration.ResearchReinventedActive = false;
                return;
            }

            IsAvailableOnlyForPrototypingMI = Utils.ReflectMethod(RRAssembly,
                "PeteTimesSix.ResearchReinvented.Extensions.RecipeDefExtensions",
                "IsAvailableOnlyForPrototyping", null,
                BindingFlags.Public | BindingFlags.Static);
        }

        /// <summary>
        /// Returns false when the reflected method was not found; otherwise the boxed bool result
        /// is unboxed, and evenIfFinished is passed through unchanged.
        /// </summary>
        public static bool IsAvailableOnlyForPrototyping(RecipeDef rdef, bool evenIfFinished = true)
        {
            if (IsAvailableOnlyForPrototypingMI == null)
                return false;

            return (bool)IsAvailableOnlyForPrototypingMI.Invoke(null, new object[] { rdef, evenIfFinished });
        }

        public static void AddPrototypes(Building_WorkTable selTable, List<RecipeHolder> result)
        {
            // Returns at once when the integration is inactive, leaving result untouched.
            if (!ModIntegration.ResearchReinventedActive) return;
            foreach (var recipe in selTable.def.AllRecipes)
            {
                if (IsAvailableOnlyForPrototyping(recipe) && recipe.AvailableOnNow(selTable))
                {
                    result.Add(new RecipeHolder("RR_PrototypePrefix".Translate() + " " + recipe.LabelCap, recipe));
                    // Besides the plain prototype entry, each building style from the player's
                    // ideos whose def matches the produced thing adds a labelled entry that
                    // carries that building.
                    foreach (var ideo in Faction.OfPlayer.ideos.AllIdeos)
                    {
                        foreach (var building in ideo.cachedPossibleBuildings)
                            if (building.ThingDef == recipe.ProducedThingDef)
                            {
                                string label = "RR_PrototypePrefix".Translate() + " " + "RecipeMake".Translate(building.LabelCap).CapitalizeFirst();
                                result.Add(new RecipeHolder(label, recipe, building));
                            }
                    }
                }
            }
        }
    }
}
