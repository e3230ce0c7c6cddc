/*
 * Keeps a defeated pawn's catalog faction in step with Thing-level changes. After SetFaction or
 * SetFactionDirect, the value of the private factionInt field is copied into the entry, which the
 * Pawn.ExposeData finalizer restores after saving and loading.
 */
using Verse;
using UnityEngine;
using Verse.AI;
using RimWorld;
using RimWorld.Planet;
using HarmonyLib;

namespace solleTec{
    [HarmonyPatch(typeof(Thing))]
    class Patch_Thing{

        [HarmonyFinalizer]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(Thing), "SetFaction")]
		private static void SetFaction_Finalizer(ref Thing __instance, Faction ___factionInt){
			if (LoserCatalog.loserDictionary.ContainsKey(__instance.thingIDNumber)) {
				if (LoserCatalog.loserDictionary[__instance.thingIDNumber].defeat) {
					LoserCatalog.loserDictionary[__instance.thingIDNumber].faction = ___factionInt;
				}
			}
		}

        /// <summary>
        /// Covering SetFactionDirect means changes that bypass SetFaction still reach the entry.
        /// Uncatalogued or non-defeated things are ignored.
        /// </summary>
        [HarmonyFinalizer]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(Thing), "SetFactionDirect")]
		private static void SetFactionDirect_Finalizer(ref Thing __instance, Faction ___factionInt){
			if (LoserCatalog.loserDictionary.ContainsKey(__instance.thingIDNumber)) {
				if (LoserCatalog.loserDictionary[__instance.thingIDNumber].defeat) {
					LoserCatalog.loserDictionary[__instance.thingIDNumber].faction = ___factionInt;
				}
			}
		}
	}
}
