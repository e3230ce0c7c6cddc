using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace solleTec
{
	[HarmonyPatch(typeof(PawnGenerator))]
	internal class Patch_PawnGenerator
	{
		// 特殊战斗力濒危的特殊对象禁止招募
		[HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(PawnGenerator), nameof(PawnGenerator.GeneratePawn), new System.Type[] { typeof(PawnGenerationRequest) })]
		private static void GeneratePawn_Postfix(Pawn __result)
		{
			// Generated pawns that are already unrecruitable are left unchanged.
			if (__result.guest != null && __result.guest.Recruitable)
			{
				if (Tool.IsBeautiful(__result))
				{
					// A beautiful pawn with a positive non-universal Beauty trait becomes
					// unrecruitable 80% of the time. Any other beautiful pawn gets a separate 50%
					// roll.
					if (__result.story?.traits?.TraitsSorted != null
						&& __result.story.traits.TraitsSorted.Any(x => x != null && x.def != null && x.def.defName == "Beauty" && x.Degree > 0 && !Tool.CheckTraitIsUniversal(__result, RimWorld.TraitDefOf.Beauty))
						&& UnityEngine.Random.value <= 0.8f)
					{
						__result.guest.Recruitable = false;
					}
					else if (UnityEngine.Random.value <= 0.5f)
					{
						__result.guest.Recruitable = false;
					}
				}
				if (Faction.OfPlayerSilentFail != null)
				{
					if (__result.guest.Recruitable)
					{
						if (Tool.IsCapable(__result, out int score))
						{
							// The chance to be unrecruitable is 0.9 − 1.2 / 2^(score−1), clamped to
							// the 0 to 1 range. For example, score 1 gives 0, score 2 gives 0.3, and
							// score 3 gives 0.6.
							if (UnityEngine.Random.value <= UnityEngine.Mathf.Clamp(0.9f - 1.2f / UnityEngine.Mathf.Pow(2, score - 1), 0f, 1f))
							{
								__result.guest.Recruitable = false;
							}
						}
					}
				}
			}
		}

		// 不得使用已有特殊对象作为重生士兵
		[HarmonyPostfix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(PawnGenerator), nameof(PawnGenerator.GetValidCandidatesToRedress))]
		private static void GetValidCandidatesToRedress_Postfix(ref System.Collections.Generic.IEnumerable<Pawn> __result)
		{
			try
			{
				if (__result != null)
				{
					// This runs as a postfix on __result, so it filters the candidates returned by
					// the original method. A pawn is excluded only if it is capable, recaptured,
					// and force-kept all at once.
					__result = __result.Where(x => x == null || !LoserCatalog.loserDictionary.ContainsKey(x.thingIDNumber) || !LoserCatalog.loserDictionary[x.thingIDNumber].capable || !LoserCatalog.loserDictionary[x.thingIDNumber].recaptured || !Find.WorldPawns.ForcefullyKeptPawns.Where(y => y != null && y.thingIDNumber == x.thingIDNumber).Any());
				}
			}
			catch (System.Exception ex)
			{
				Log.Warning(" threw exception in Patch_PawnGenerator.GetValidCandidatesToRedress_Postfix " + ex.ToString());
			}
		}
	}
}
