using System.Linq;
using HarmonyLib;
using Verse;
using RimWorld;
using UnityEngine;

namespace TinkerMod
{
	public class TinkeringMod : Mod
	{
		public TinkeringMod(ModContentPack pack) : base(pack)
		{
			// PatchAll applies every HarmonyPatch class in this assembly when the mod loads.
			new Harmony("TinkeringMod").PatchAll();
		}
	}

	// RecipeWorker_Tinker: despawn non-stacking weapons/apparel instead of consuming them
	public class RecipeWorker_Tinker : RecipeWorker
	{
		public override void ConsumeIngredient(Thing ingredient, RecipeDef recipe, Map map)
		{
			ThingDef ingredientDef = ingredient.def;
			// Only single items are despawned whole; stacked ingredients fall back to the base
			// consumption so counts are reduced normally.
			if (ingredient.stackCount == 1 && (ingredientDef.IsWeapon || ingredientDef.IsApparel))
				ingredient.DeSpawn();
			else
				base.ConsumeIngredient(ingredient, recipe, map);
		}
	}

	// IsUsableIngredient patch: Tinker accepts any weapon/apparel with quality < Legendary;
	// Biohack accepts only biocoded weapons/apparel and falls through to default logic for other ingredients.
	[HarmonyPatch(typeof(WorkGiver_DoBill), "IsUsableIngredient")]
	public static class WorkGiver_DoBill_IsUsableIngredient_TinkerOrHack
	{
		/// <summary>
		/// Highest priority makes this prefix run before other mods' prefixes on the same method.
		/// </summary>
		[HarmonyPriority(int.MaxValue)]
		public static bool Prefix(Bill bill, Thing t, ref bool __result)
		{
			// Returning false skips the game's own check entirely, so every ingredient of this
			// bill must get its result decided in this branch.
			if (bill.recipe?.workerClass == typeof(RecipeWorker_Tinker))
			{
				if (!t.def.IsWeapon && !t.def.IsApparel)
				{
					// Non-gear ingredients are judged only by the first ingredient filter,
					// bypassing the bill's own allowed-ingredient settings.
					__result = bill.recipe.ingredients[0].filter.AllowedThingDefs.Contains(t.def);
				}
				else
				{
					// A Legendary item, or one without a quality comp, is rejected here, so the
					// products patch below only sees ingredients it can raise.
					__result = bill.IsFixedOrAllowedIngredient(t) && t.TryGetComp<CompQuality>() is { Quality: < QualityCategory.Legendary };
				}
				return false;
			}
			else if (bill.recipe?.workerClass == typeof(RecipeWorker_Biohack))
			{
				if (!t.def.IsWeapon && !t.def.IsApparel)
					return true; // let original method handle non-weapon ingredients
				CompBiocodable biocodable = t.TryGetComp<CompBiocodable>();
				if (biocodable != null && biocodable.Biocoded)
				{
					__result = bill.IsFixedOrAllowedIngredient(t); // removes quality restriction
					return false;
				}
				__result = false; // biohack: only biocoded weapons/apparel
				return false;
			}
			return true; // pass through all other recipes unchanged
		}
	}

	// MakeRecipeProducts patch: for Tinker recipe, clone stats at max(input, pawn skill) quality — not Random —
	// so low-skill pawns can't accidentally downgrade the tinkered result. All other recipes use the original method.
	[HarmonyPatch(typeof(GenRecipe), "MakeRecipeProducts")]
	public static class GenRecipe_MakeRecipeProducts_Patch
	{
		[HarmonyPriority(int.MaxValue)]
		public static bool Prefix(RecipeDef recipeDef, System.Collections.Generic.List<Thing> ingredients, Pawn worker, ref System.Collections.Generic.IEnumerable<Thing> __result)
		{
			if (recipeDef.workerClass == typeof(RecipeWorker_Tinker))
			{
				// Find the weapon/apparel ingredient below Legendary quality
				Thing ing = ingredients.FirstOrDefault(t => (t.def.IsWeapon || t.def.IsApparel) && t.TryGetComp<CompQuality>() is { Quality: < QualityCategory.Legendary });
				// With no matching ingredient the original method runs and makes the recipe's
				// usual products.
				if (ing != null)
				{
					CompQuality inputComp = ing.TryGetComp<CompQuality>();
					// Normal is only a fallback; the usability check already requires a quality
					// comp, so it applies only if that check was bypassed.
					QualityCategory inputQuality = inputComp?.Quality ?? QualityCategory.Normal;
					Thing product = ThingMaker.MakeThing(ing.def, ing.Stuff);
					// Hit points carry over, so the new item keeps the old one's wear.
					product.HitPoints = ing.HitPoints;
					product.stackCount = 1;
					CompQuality productComp = product.TryGetComp<CompQuality>();
					if (productComp != null)
					{
						// Use input quality as floor — never downgrade; skill can only raise the roll within [inputQuality, Legendary].
						QualityCategory skillQuality = QualityUtility.GenerateQualityCreatedByPawn(worker, SkillDefOf.Crafting, true);
						// Mathf.Max works on ints, so the enum is cast out and back; e.g. input
						// Good with a Poor roll yields Good, and input Normal with an Excellent
						// roll yields Excellent.
						QualityCategory quality = (QualityCategory)(byte)Mathf.Max((int)inputQuality, (int)skillQuality);
						if (quality > QualityCategory.Legendary) quality = QualityCategory.Legendary;
						productComp.SetQuality(quality, ArtGenerationContext.Colony);
					}
					__result = product.YieldSingle();
					return false;
				}
			}
			return true;
		}
	}

	// RecipeWorker_Biohack: despawn non-stacking weapons/apparel instead of consuming them
	public class RecipeWorker_Biohack : RecipeWorker
	{
		public override void ConsumeIngredient(Thing ingredient, RecipeDef recipe, Map map)
		{
			if (ingredient.stackCount == 1 && (ingredient.def.IsWeapon || ingredient.def.IsApparel))
			{
				ingredient.DeSpawn();
			}
			else
			{
				base.ConsumeIngredient(ingredient, recipe, map);
			}
		}
	}

	// MakeRecipeProducts patch: for Biohack recipe, strip the biocode and clone stats preserving original quality.
	[HarmonyPatch(typeof(GenRecipe), "MakeRecipeProducts")]
	public static class GenRecipe_MakeRecipeProducts_Biohack
	{
		[HarmonyPriority(int.MaxValue)]
		public static bool Prefix(RecipeDef recipeDef, System.Collections.Generic.List<Thing> ingredients, Pawn worker, ref System.Collections.Generic.IEnumerable<Thing> __result)
		{
			if (recipeDef.workerClass == typeof(RecipeWorker_Biohack))
			{
				// Returning true keeps this Prefix from affecting any other recipe, so it can
				// share MakeRecipeProducts with the tinker patch.
				Thing ing = ingredients.FirstOrDefault(t => (t.def.IsWeapon || t.def.IsApparel) && t.TryGetComp<CompBiocodable>() is { Biocoded: true });
				if (ing != null)
				{
					Thing product = ThingMaker.MakeThing(ing.def, ing.Stuff);
					product.HitPoints = ing.HitPoints;
					product.stackCount = 1;
					CompQuality inputComp = ing.TryGetComp<CompQuality>();
					CompQuality productComp = product.TryGetComp<CompQuality>();
					if (inputComp != null && productComp != null)
						productComp.SetQuality(inputComp.Quality, ArtGenerationContext.Colony);
					CompBiocodable productBio = product.TryGetComp<CompBiocodable>();
					// The product is a new thing; unlocking is done only if it comes out already
					// biocoded.
					if (productBio != null && productBio.Biocoded)
						productBio.UnCode();
					__result = product.YieldSingle();
					return false;
				}
			}
			return true;
		}
	}
}
