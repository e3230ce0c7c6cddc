/*
 * Blood filth is not dropped while Patch_Pawn.attacker is set and that attacker's current job is
 * PrisonerEducation. The attacker is set in the Pawn.PostApplyDamage prefix and cleared in its
 * finalizer. On any exception the original runs.
 */
using System;
using UnityEngine;
using Verse;
using Verse.AI;
using RimWorld;
using HarmonyLib;

namespace solleTec{
    [HarmonyPatch(typeof(Pawn_HealthTracker))]
    class Patch_Pawn_HealthTracker{
        [HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(Pawn_HealthTracker), "DropBloodFilth")]
		private static bool DropBloodFilth_Prefix(){
			try{
				if(Patch_Pawn.attacker != null){
					if(Patch_Pawn.attacker.CurJob != null){
						if(Patch_Pawn.attacker.CurJob?.def?.defName == KUKKOLO_DefOf.KUKKOLO_PrisonerEducation.defName){
							return false;
						}
					}
				}
				return true;
			}
			catch(Exception ex){
				Log.Warning(" threw exception in Patch_Pawn_HealthTracker.DropBloodFilth_Prefix " + ex.ToString());
				return true;
			}
		}
	}
}
