/*
 * Records which pawns had their character or social tab opened while their catalog entry carried a
 * pending trait or thought flag. Opening such a tab plays the curse sound and stores true under
 * the pawn's thingIDNumber. Clicking outside the window clears both the flag and the record. The
 * close-tab and cancel-key patches read and remove entries from these same dictionaries.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.Sound;

namespace solleTec
{
	[HarmonyPatch(typeof(InspectTabBase))]
	internal class Patch_InspectTabBase
	{
		/// <summary>
		/// Maps a pawn's thingIDNumber to true once its character tab was opened with erasedTrait
		/// set. The cancel-key patch requires a true entry here before it clears the flag.
		/// </summary>
		internal static Dictionary<int, bool> characterTabIsOpened = new Dictionary<int, bool>();
		/// <summary>
		/// Same as characterTabIsOpened, but for the social tab and the erasedThought flag.
		/// </summary>
		internal static Dictionary<int, bool> socialTabIsOpened = new Dictionary<int, bool>();

		// 移除TAB页,产生痕迹
		[HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(InspectTabBase), nameof(InspectTabBase.OnOpen))]
		private static void OnOpen_Postfix(InspectTabBase __instance)
		{
			// The pawn comes from the selector, not the tab. Nothing happens unless exactly one
			// pawn is selected.
			if (__instance is ITab_Pawn_Character)
			{
				if (Find.Selector.SingleSelectedThing is Pawn instance)
				{
					if (LoserCatalog.loserDictionary.ContainsKey(instance.thingIDNumber) && !LoserCatalog.loserDictionary[instance.thingIDNumber].erased && LoserCatalog.loserDictionary[instance.thingIDNumber].erasedTrait)
					{
						KUKKOLO_DefOf.KUKKOLO_Curse.PlayOneShotOnCamera();

						// The indexer assigns rather than adds, so reopening the tab overwrites
						// the entry instead of throwing on a duplicate key.
						characterTabIsOpened[instance.thingIDNumber] = true;
					}
				}
			}
			if (__instance is ITab_Pawn_Social)
			{
				if (Find.Selector.SingleSelectedThing is Pawn instance)
				{
					if (LoserCatalog.loserDictionary.ContainsKey(instance.thingIDNumber) && !LoserCatalog.loserDictionary[instance.thingIDNumber].erased && LoserCatalog.loserDictionary[instance.thingIDNumber].erasedThought)
					{
						KUKKOLO_DefOf.KUKKOLO_Curse.PlayOneShotOnCamera();
						socialTabIsOpened[instance.thingIDNumber] = true;
					}
				}
			}
		}

		// 使用KUKKOLO或点击空白取消移除TAB页
		[HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(InspectTabBase), nameof(InspectTabBase.Notify_ClickOutsideWindow))]
		private static void Notify_ClickOutsideWindow_Prefix(ITab __instance)
		{
			try
			{
				if (__instance is ITab_Pawn_Character)
				{
					if (Find.Selector.SingleSelectedThing is Pawn instance)
					{
						if (LoserCatalog.loserDictionary.ContainsKey(instance.thingIDNumber) && !LoserCatalog.loserDictionary[instance.thingIDNumber].erased && LoserCatalog.loserDictionary[instance.thingIDNumber].erasedTrait)
						{
							// The flag is cleared whether or not the tab was recorded as opened,
							// unlike in the cancel-key path.
							LoserCatalog.loserDictionary[instance.thingIDNumber].erasedTrait = false;
							if (characterTabIsOpened.ContainsKey(instance.thingIDNumber))
							{
								characterTabIsOpened.Remove(instance.thingIDNumber);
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
							if (socialTabIsOpened.ContainsKey(instance.thingIDNumber))
							{
								socialTabIsOpened.Remove(instance.thingIDNumber);
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Warning(" threw exception in Patch_InspectTabBase.Notify_ClickOutsideWindow_Prefix " + ex.ToString());
			}
		}
	}
}
