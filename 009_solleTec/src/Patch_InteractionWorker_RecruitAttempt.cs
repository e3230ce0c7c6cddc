/*
 * After DoRecruit, a recruited pawn whose catalog entry is defeated loses its usual RecruitedMe
 * memory of the recruiter. It gains a Rancor thought toward every founding member and toward the
 * recruiter. Each target's ID and full name are added to the entry's enmaID and enmaName lists,
 * and the entry is stamped with the current tick and marked accepted. Pawns outside the catalog,
 * or catalogued but not defeated, are left as the original method leaves them.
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
    [HarmonyPatch(typeof(InteractionWorker_RecruitAttempt))]
    class Patch_InteractionWorker_RecruitAttempt{
        [HarmonyPostfix]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(InteractionWorker_RecruitAttempt), "DoRecruit", new Type[]{typeof(Pawn), typeof(Pawn), typeof(string), typeof(string), typeof(bool), typeof(bool)}, new ArgumentType[]{ArgumentType.Normal, ArgumentType.Normal, ArgumentType.Out, ArgumentType.Out, ArgumentType.Normal, ArgumentType.Normal})]
		private static void DoRecruit_Postfix(Pawn recruiter, ref Pawn recruitee){
			// Each link of the needs, mood, thoughts and memories chain is checked for null before
			// the memory handler is used.
			if (recruitee != null) {
				if (recruitee.needs != null) {
					if (recruitee.needs.mood != null) {
						if (recruitee.needs.mood.thoughts != null) {
							if (recruitee.needs.mood.thoughts.memories != null) {
								if (LoserCatalog.loserDictionary.ContainsKey(recruitee.thingIDNumber)) {
									if (LoserCatalog.loserDictionary[recruitee.thingIDNumber].defeat) {
										Pawn me = recruitee;
										// Only this pawn's own RecruitedMe memory about this
										// recruiter is removed; other RecruitedMe memories stay.
										Thought_Memory thought = recruitee.needs.mood.thoughts.memories.Memories.Where(x => x != null && x.def != null && x.def.defName == "RecruitedMe" && x.pawn == me && x.otherPawn == recruiter).FirstOrDefault();
										if(thought != null){
											recruitee.needs.mood.thoughts.memories.RemoveMemory(thought);
										}
										ThoughtDef thoughtDef = Tool.Rancor();
										// Founding members are walked from the last index down,
										// and null members are skipped. A name is recorded only
										// when one exists, so enmaName can end up shorter than
										// enmaID.
										for (int i = LoserCatalog.foundingMember.Count() - 1; i >= 0; i--) {
											if(LoserCatalog.foundingMember[i] != null) {
												recruitee.needs.mood.thoughts.memories.TryGainMemory(thoughtDef, LoserCatalog.foundingMember[i]);
												LoserCatalog.loserDictionary[recruitee.thingIDNumber].enmaID.Add(LoserCatalog.foundingMember[i].thingIDNumber);
												if (LoserCatalog.foundingMember[i].Name != null) {
												LoserCatalog.loserDictionary[recruitee.thingIDNumber].enmaName.Add(LoserCatalog.foundingMember[i].Name == null ? "null Name" : LoserCatalog.foundingMember[i].Name.ToStringFull);
												}
											}
										}
										// A recruiter who is also a founding member already got
										// the thought in the loop, so it is not added a second
										// time.
										if (!LoserCatalog.foundingMember.Contains(recruiter)) {
											recruitee.needs.mood.thoughts.memories.TryGainMemory(thoughtDef, recruiter);
											LoserCatalog.loserDictionary[recruitee.thingIDNumber].enmaID.Add(recruiter.thingIDNumber);
											if (recruiter.Name != null) {
											LoserCatalog.loserDictionary[recruitee.thingIDNumber].enmaName.Add(recruiter.Name == null ? "null Name" : recruiter.Name.ToStringFull);
											}
										}
										// rancortime holds the game tick at which the resentment
										// began.
										LoserCatalog.loserDictionary[recruitee.thingIDNumber].rancortime = Find.TickManager.TicksGame;
										LoserCatalog.loserDictionary[recruitee.thingIDNumber].accepted = true;
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
