/*
 * Makes catalog pawns sleep badly while they are erased, or for 180000 ticks after a positive
 * erasedtime. Their rest gain is cut, the lay-down report reads as a nightmare while they are
 * asleep, and their lying facing is forced to west or east by Tool.Metronome. The three patches
 * repeat the same catalog test on their own and share no state.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace solleTec
{
	[HarmonyPatch(typeof(Need_Rest))]
	internal class Patch_Need_Rest
	{
		// 做噩梦
		[HarmonyPrefix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(Need_Rest), nameof(Need_Rest.TickResting))]
		private static void TickResting_Prefix(ref float restEffectiveness, Pawn ___pawn)
		{
			// Only a positive effectiveness is changed; zero or a negative value passes through
			// untouched.
			if (restEffectiveness > 0 && ___pawn != null)
			{
				if (LoserCatalog.loserDictionary != null && LoserCatalog.loserDictionary.ContainsKey(___pawn.thingIDNumber))
				{
					// An erasedtime of 0 or less counts as no time recorded. Otherwise the effect
					// lasts while erasedtime + 180000 is still ahead of the current game tick.
					if (LoserCatalog.loserDictionary[___pawn.thingIDNumber].erased || (LoserCatalog.loserDictionary[___pawn.thingIDNumber].erasedtime > 0 && LoserCatalog.loserDictionary[___pawn.thingIDNumber].erasedtime + 180000 > Find.TickManager.TicksGame))
					{
						float restRate = ___pawn.GetStatValue(RimWorld.StatDefOf.RestRateMultiplier);
						if (restRate > 1f)
						{
							// Half of any rest-rate bonus above 1 is divided out, and then the
							// result is halved. For example, restRate 2 divides by 1.5 and then by
							// 2, leaving one third of the original. Rates of 1 or less only get
							// the halving.
							restEffectiveness /= (1f + (restRate - 1f) / 2f);
						}
						restEffectiveness /= 2f;
					}
				}
			}
		}
	}

	[HarmonyPatch(typeof(JobDriver_LayDown))]
	internal class Patch_JobDriver_LayDown
	{
		// 做噩梦标记
		[HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(JobDriver_LayDown), nameof(JobDriver_LayDown.GetReport))]
		private static void GetReport_Postfix(ref string __result, Pawn ___pawn)
		{
			if (___pawn != null)
			{
				if (LoserCatalog.loserDictionary != null && LoserCatalog.loserDictionary.ContainsKey(___pawn.thingIDNumber))
				{
					if (LoserCatalog.loserDictionary[___pawn.thingIDNumber].erased || (LoserCatalog.loserDictionary[___pawn.thingIDNumber].erasedtime > 0 && LoserCatalog.loserDictionary[___pawn.thingIDNumber].erasedtime + 180000 > Find.TickManager.TicksGame))
					{
						// The report text changes only while the current driver says the pawn is
						// asleep. A pawn lying awake keeps the normal report.
						if (___pawn.jobs != null && ___pawn.jobs.curDriver != null && ___pawn.jobs.curDriver.asleep)
						{
							__result = "KUKKOLO_Nightmare".Translate();
						}
					}
				}
			}
		}
	}

	[HarmonyPatch(typeof(PawnRenderer))]
	internal class Patch_PawnRenderer
	{
		// 做噩梦
		[HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(PawnRenderer), nameof(PawnRenderer.LayingFacing))]
		private static void LayingFacing_Postfix(ref Rot4 __result, Pawn ___pawn)
		{
			if (___pawn != null)
			{
				if (LoserCatalog.loserDictionary != null && LoserCatalog.loserDictionary.ContainsKey(___pawn.thingIDNumber))
				{
					if (LoserCatalog.loserDictionary[___pawn.thingIDNumber].erased || (LoserCatalog.loserDictionary[___pawn.thingIDNumber].erasedtime > 0 && LoserCatalog.loserDictionary[___pawn.thingIDNumber].erasedtime + 180000 > Find.TickManager.TicksGame))
					{
						if (___pawn.jobs != null && ___pawn.jobs.curDriver != null && ___pawn.jobs.curDriver.asleep)
						{
							// The facing is West when Tool.Metronome(60, 120, pawn) returns true
							// and East otherwise. This overrides whatever facing the renderer
							// chose.
							if (Tool.Metronome(60, 120, ___pawn))
							{
								__result = Rot4.West;
							}
							else
							{
								__result = Rot4.East;
							}
						}
					}
				}
			}
		}
	}
}
