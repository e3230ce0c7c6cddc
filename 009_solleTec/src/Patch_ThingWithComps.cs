/*
 * Returns false, skipping ThingWithComps.PreApplyDamage, while the Pawn.PreApplyDamage prefix has
 * set Patch_Pawn.thingWithComps_PreApplyDamageNeedSkip. Otherwise, or on an exception, the
 * original runs.
 */
using System;
using Verse;
using UnityEngine;
using Verse.AI;
using RimWorld;
using RimWorld.Planet;
using HarmonyLib;

namespace solleTec{
    [HarmonyPatch(typeof(ThingWithComps))]
    class Patch_ThingWithComps{
        [HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(ThingWithComps), "PreApplyDamage")]
		private static bool PreApplyDamage_Prefix(){
			try{
				if(Patch_Pawn.thingWithComps_PreApplyDamageNeedSkip){
					return false;
				}
			return true;
			}
			catch(Exception ex){
				Log.Warning(" threw exception in Patch_ThingWithComps.PreApplyDamage_Prefix " + ex.ToString());
				return true;
			}
		}
	}
}
