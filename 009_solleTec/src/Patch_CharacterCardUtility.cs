/*
 * Draws a "Blood" texture over the character card of any pawn whose catalog entry is not erased
 * but still has erasedTrait set. The texture is looked up once and cached in a static field that
 * the social card patch also uses.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace solleTec
{
	[StaticConstructorOnStartup]
	[HarmonyPatch(typeof(CharacterCardUtility))]
	internal class Patch_CharacterCardUtility
	{
		internal static Texture2D tex = null;

		// TAB页显示血迹
		[HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(CharacterCardUtility), nameof(CharacterCardUtility.DoLeftSection))]
		private static void DoLeftSection_Postfix(Rect rect, Rect leftRect, Pawn pawn)
		{
			if (pawn != null)
			{
				if (LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber) && !LoserCatalog.loserDictionary[pawn.thingIDNumber].erased && LoserCatalog.loserDictionary[pawn.thingIDNumber].erasedTrait)
				{
					if (tex == null)
					{
						// The lookup passes false for error reporting, so a missing asset leaves
						// tex null and the lookup is simply retried on the next draw.
						tex = ContentFinder<Texture2D>.Get("Blood", false);
					}
					Tool.DrawTextureFitted(rect, tex);
				}
			}
		}
	}
}
