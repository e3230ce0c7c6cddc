/*
 * When cancel is pressed on an immediate window or the inspect pane, clears pending trait and
 * thought flags for the single selected pawn. The two flags are checked independently, so one
 * press can clear both. Because this is a void prefix that swallows and logs exceptions, the
 * window's own cancel handling always runs afterwards.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace solleTec
{
	[HarmonyPatch(typeof(Window))]
	internal class Patch_Window
	{
		// 使用KUKKOLO或点击空白取消移除TAB页
		[HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(Window), nameof(Window.OnCancelKeyPressed))]
		private static void OnCancelKeyPressed_Prefix(Window __instance)
		{
			try
			{
				// The cancel key dismisses the effect on immediate windows and the inspect pane. Unlike closing a
				// tab, it also requires that the tab was actually opened for the selected pawn.
				if (__instance is ImmediateWindow || __instance is MainTabWindow_Inspect)
				{
					if (Find.Selector.SingleSelectedThing is Pawn instance)
					{
						if (LoserCatalog.loserDictionary.ContainsKey(instance.thingIDNumber) && !LoserCatalog.loserDictionary[instance.thingIDNumber].erased && LoserCatalog.loserDictionary[instance.thingIDNumber].erasedTrait)
						{
							// A pawn whose tab was never recorded as opened keeps its flag. The
							// overlay then stays until that tab is opened and dismissed.
							if (Patch_InspectTabBase.characterTabIsOpened.ContainsKey(instance.thingIDNumber) && Patch_InspectTabBase.characterTabIsOpened[instance.thingIDNumber])
							{
								LoserCatalog.loserDictionary[instance.thingIDNumber].erasedTrait = false;
								Patch_InspectTabBase.characterTabIsOpened.Remove(instance.thingIDNumber);
							}
						}

						// This check runs whether or not the trait branch above cleared anything.
						if (LoserCatalog.loserDictionary.ContainsKey(instance.thingIDNumber) && !LoserCatalog.loserDictionary[instance.thingIDNumber].erased && LoserCatalog.loserDictionary[instance.thingIDNumber].erasedThought)
						{
							if (Patch_InspectTabBase.socialTabIsOpened.ContainsKey(instance.thingIDNumber) && Patch_InspectTabBase.socialTabIsOpened[instance.thingIDNumber])
							{
								LoserCatalog.loserDictionary[instance.thingIDNumber].erasedThought = false;
								Patch_InspectTabBase.socialTabIsOpened.Remove(instance.thingIDNumber);
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Warning(" threw exception in Patch_Window.OnCancelKeyPressed_Prefix " + ex.ToString());
			}
		}
	}
}
