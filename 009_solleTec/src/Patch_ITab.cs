/*
 * Runs before any inspect tab closes. If the tab is the character tab or the social tab, it clears
 * that tab's pending flag (erasedTrait or erasedThought) for the single selected pawn and drops
 * the pawn's opened marker. Any exception is logged as a warning and swallowed, so the tab still
 * closes normally.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace solleTec
{
	[HarmonyPatch(typeof(ITab))]
	internal class Patch_ITab
	{
		// 使用KUKKOLO或点击空白取消移除TAB页
		[HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(ITab), nameof(ITab.CloseTab))]
		private static void CloseTab_Prefix(ITab __instance)
		{
			try
			{
				// The character and social checks are separate ifs. Only the branch matching the
				// closing tab's type does anything.
				if (__instance is ITab_Pawn_Character)
				{
					if (Find.Selector.SingleSelectedThing is Pawn instance)
					{
						if (LoserCatalog.loserDictionary.ContainsKey(instance.thingIDNumber) && !LoserCatalog.loserDictionary[instance.thingIDNumber].erased && LoserCatalog.loserDictionary[instance.thingIDNumber].erasedTrait)
						{
							// The flag is cleared even when no opened marker exists. After that,
							// the overlay and the curse sound in OnOpen no longer trigger for this
							// pawn.
							LoserCatalog.loserDictionary[instance.thingIDNumber].erasedTrait = false;
							if (Patch_InspectTabBase.characterTabIsOpened.ContainsKey(instance.thingIDNumber))
							{
								Patch_InspectTabBase.characterTabIsOpened.Remove(instance.thingIDNumber);
							}
						}
					}
				}
				if (__instance is ITab_Pawn_Social)
				{
					if (Find.Selector.SingleSelectedThing is Pawn instance)
					{
						if (LoserCatalog.loserDictionary.ContainsKey(instance.thingIDNumber) && !LoserCatalog.loserDictionary[instance.thingIDNumber].erased && LoserCatalog.loserDictionary[instance.thingIDNumber].erasedThought)
						{
							LoserCatalog.loserDictionary[instance.thingIDNumber].erasedThought = false;
							if (Patch_InspectTabBase.socialTabIsOpened.ContainsKey(instance.thingIDNumber))
							{
								Patch_InspectTabBase.socialTabIsOpened.Remove(instance.thingIDNumber);
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Warning(" threw exception in Patch_ITab.CloseTab_Prefix " + ex.ToString());
			}
		}
	}
}
