/*
 * After a carried pawn is checked for becoming a prisoner, the job's private Takee property is
 * read by reflection. A non-null pawn is handed to Tool.SetUpCrack_Of_Unwaveringly_Loyal.
 */
using UnityEngine;
using Verse;
using RimWorld;
using Verse.AI;
using HarmonyLib;

namespace solleTec{
    [HarmonyPatch(typeof(JobDriver_TakeToBed))]
    class Patch_JobDriver_TakeToBed{
		
        [HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(JobDriver_TakeToBed), "CheckMakeTakeePrisoner")]
		private static void CheckMakeTakeePrisoner_Postfix(ref JobDriver_TakeToBed __instance){
			Pawn pawn = AccessTools.Property(typeof(JobDriver_TakeToBed), "Takee").GetValue(__instance) as Pawn;
			if (pawn != null){
				Tool.SetUpCrack_Of_Unwaveringly_Loyal(pawn);
			}
			return;
		}

	}
}
