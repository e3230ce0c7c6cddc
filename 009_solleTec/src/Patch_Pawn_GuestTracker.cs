/*
 * Lets the catalog decide recruitability. A catalogued pawn reads as recruitable exactly when its
 * entry is defeated. Setting Recruitable to true is ignored for a catalogued pawn that is not
 * defeated. Pawns outside the catalog keep the game's behavior.
 */
using System;
using Verse;
using UnityEngine;
using Verse.AI;
using RimWorld;
using RimWorld.Planet;
using HarmonyLib;

namespace solleTec{
    [HarmonyPatch(typeof(Pawn_GuestTracker))]
    class Patch_Pawn_GuestTracker{
        [HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(Pawn_GuestTracker), "Recruitable", MethodType.Setter)]
		private static bool Recruitable_Prefix(bool value, Pawn ___pawn){
			try{
				// Returning false skips the original setter and leaves the stored value as it was.
				// False values and defeated pawns pass through, as does any call that throws.
				if (value && LoserCatalog.loserDictionary.ContainsKey(___pawn.thingIDNumber) && !LoserCatalog.loserDictionary[___pawn.thingIDNumber].defeat){
					return false;
				}
				return true;
			}
			catch (Exception ex){
                Log.Warning(" threw exception in Patch_Pawn_GuestTracker.Recruitable_Prefix" + ex.ToString());
				return true;
			}
		}
		
        [HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(Pawn_GuestTracker), "Recruitable", MethodType.Getter)]
		private static void Recruitable_Postfix(ref bool __result, Pawn ___pawn){
			// Replaces whatever the original getter computed, for catalogued pawns only.
			if (LoserCatalog.loserDictionary.ContainsKey(___pawn.thingIDNumber)) {
				if (LoserCatalog.loserDictionary[___pawn.thingIDNumber].defeat) {
					__result = true;
				}
				else{
					__result = false;
				}
			}
		}
	}
}
