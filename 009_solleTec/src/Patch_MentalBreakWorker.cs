/*
 * Handles a pawn that has the KUKKOLO_Crack_Of_Unwaveringly_Loyal hediff and a catalog entry. When
 * a mental break starts or its letter is sent, that hediff's severity rises by a random amount
 * scaled by the comp's mentalTtoughness, and the new value is mirrored into the entry. Extreme
 * breaks add twice the range of major ones, and any other intensity changes nothing. The two
 * postfixes share the same logic and run independently, so a break for which both methods return
 * true raises severity twice.
 */
using System;
using System.Linq;
using Verse;
using Verse.AI;
using RimWorld;
using HarmonyLib;

namespace solleTec{
    [HarmonyPatch(typeof(MentalBreakWorker))]
    class Patch_MentalBreakWorker{

        [HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(MentalBreakWorker), "TryStart")]
		private static void TryStart_Postfix(bool __result, MentalBreakDef ___def, ref Pawn pawn){
			// Nothing happens unless the original method reported success.
			if (__result && ___def != null && pawn != null && pawn.health != null && pawn.health.hediffSet != null){
				if (pawn.health.hediffSet.hediffs.Any(x => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.defName)){
					if (LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber)){
						HediffWithComps hediff = pawn.health.hediffSet.GetFirstHediffOfDef(KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal) as HediffWithComps;
						if (hediff != null){
							// The multiplier comes from the first
							// KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal comp; a value of 0
							// leaves severity unchanged for every break.
							float mentalTtoughness = hediff.comps.Where(x => x is KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal).Cast<KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal>().FirstOrDefault().mentalTtoughness;
							// Extreme adds 0.08 to 0.16 times the multiplier. With a multiplier of
							// 0.5 and a roll of 0.12, severity 0.30 becomes 0.36. The entry copies
							// Severity as read back after the assignment, not the computed sum.
							if (___def.intensity == MentalBreakIntensity.Extreme){
								hediff.Severity = hediff.Severity + UnityEngine.Random.Range(0.08f, 0.16f) * mentalTtoughness;
								LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = hediff.Severity;
								return;
							}
							// Major adds 0.04 to 0.08 times the multiplier.
							if (___def.intensity == MentalBreakIntensity.Major){
								hediff.Severity = hediff.Severity + UnityEngine.Random.Range(0.04f, 0.08f) * mentalTtoughness;
								LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = hediff.Severity;
								return;
							}
						}
					}
				}
			}
		}

        [HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(MentalBreakWorker), "TrySendLetter")]
		private static void TrySendLetter_Postfix(bool __result, MentalBreakDef ___def, ref Pawn pawn){
			// Same checks and increments as the TryStart postfix, applied when the break letter is
			// sent.
			if (__result && ___def != null && pawn != null && pawn.health != null && pawn.health.hediffSet != null){
				if (pawn.health.hediffSet.hediffs.Any(x => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.defName)){
					if (LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber)){
						HediffWithComps hediff = pawn.health.hediffSet.GetFirstHediffOfDef(KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal) as HediffWithComps;
						if (hediff != null){
							float mentalTtoughness = hediff.comps.Where(x => x is KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal).Cast<KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal>().FirstOrDefault().mentalTtoughness;
							if (___def.intensity == MentalBreakIntensity.Extreme){
								hediff.Severity = hediff.Severity + UnityEngine.Random.Range(0.08f, 0.16f) * mentalTtoughness;
								LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = hediff.Severity;
								return;
							}
							if (___def.intensity == MentalBreakIntensity.Major){
								hediff.Severity = hediff.Severity + UnityEngine.Random.Range(0.04f, 0.08f) * mentalTtoughness;
								LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = hediff.Severity;
								return;
							}
						}
					}
				}
			}
		}
	}
}
