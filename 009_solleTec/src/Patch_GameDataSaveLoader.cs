/*
 * Before the game is written, copies each catalogued pawn's TimeAsColonistOrColonyAnimal record
 * into its catalog entry. The Pawn.ExposeData patches zero that record while saving, and the
 * finalizer then puts this cached value back. The highest priority makes this run ahead of other
 * SaveGame prefixes.
 */
using System;
using System.Linq;
using Verse;
using UnityEngine;
using Verse.AI;
using RimWorld;
using RimWorld.Planet;
using HarmonyLib;

namespace solleTec{
    [HarmonyPatch(typeof(GameDataSaveLoader))]
    class Patch_GameDataSaveLoader{

        [HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(GameDataSaveLoader), "SaveGame")]
		private static void SaveGame_Prefix(){
			try{
				// Pawns are taken alive or dead from all maps, the world and temporary holders.
				// ToList fixes the set before any entry is written.
				foreach (Pawn pawn in PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Where(x => x != null && LoserCatalog.loserDictionary.ContainsKey(x.thingIDNumber)).ToList()) {
					if (pawn.records != null) {
						LoserCatalog.loserDictionary[pawn.thingIDNumber].recordsTimeAsColonistOrColonyAnimal = 
														Patch_Pawn.records(pawn.records)[RecordDefOf.TimeAsColonistOrColonyAnimal];
					}
				}
			}
			catch (Exception ex){
				// An exception stops the loop but is only logged, so the save itself goes ahead.
				Log.Warning(" threw exception in Patch_GameDataSaveLoader.SaveGame_Prefix " + ex.ToString());
			}
		}
	}
}
