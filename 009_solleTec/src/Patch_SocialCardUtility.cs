/*
 * Draws the same "Blood" overlay on the social card as on the character card. It loads the cached
 * texture in Patch_CharacterCardUtility if needed and reuses it.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace solleTec
{
	[HarmonyPatch(typeof(SocialCardUtility))]
	internal class Patch_SocialCardUtility
	{
		// TAB页显示血迹
		[HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(SocialCardUtility), nameof(SocialCardUtility.DrawSocialCard))]
		private static void DrawSocialCard_Postfix(Rect rect, Pawn pawn)
		{
			if (pawn != null)
			{
				// The overlay depends on erasedTrait, the same flag the character card uses, not
				// on erasedThought.
				if (LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber) && !LoserCatalog.loserDictionary[pawn.thingIDNumber].erased && LoserCatalog.loserDictionary[pawn.thingIDNumber].erasedTrait)
				{
					if (Patch_CharacterCardUtility.tex == null)
					{
						Patch_CharacterCardUtility.tex = ContentFinder<Texture2D>.Get("Blood", false);
					}
					Tool.DrawTextureFitted(rect, Patch_CharacterCardUtility.tex);
				}
			}
		}
	}
}
