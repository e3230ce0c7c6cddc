/*
 * Defeated, catalogued pawns are written to saves with their origin faction, a zeroed
 * TimeAsColonistOrColonyAnimal record and Recruitable off. They get their current faction, record
 * and recruitability back when ExposeData finishes or loading completes. SetFaction changes are
 * copied into the entry so the restore uses the latest faction. Two static values carry state
 * between damage patches: an attacker read by the blood-filth patch and a skip flag read by the
 * ThingWithComps patch. Each is set in a prefix and cleared in a finalizer.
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
    [HarmonyPatch(typeof(Pawn))]
    class Patch_Pawn{
		/// <summary>
		/// Writes Thing's private faction field directly, so the faction can be swapped around a
		/// save without SetFaction and without the SetFaction finalizers overwriting the entry's
		/// stored faction.
		/// </summary>
		private static readonly AccessTools.FieldRef<Thing, Faction> factionInt =
			AccessTools.FieldRefAccess<Faction>(typeof(Thing), "factionInt");
		/// <summary>
		/// Direct access to the record tracker's value map, used to overwrite a record; the
		/// SaveGame prefix also reads it.
		/// </summary>
		internal static readonly AccessTools.FieldRef<Pawn_RecordsTracker, DefMap<RecordDef, float>> records =
			AccessTools.FieldRefAccess<DefMap<RecordDef, float>>(typeof(Pawn_RecordsTracker), "records");
		/// <summary>
		/// True only between the PreApplyDamage prefix and finalizer when a pawn doing
		/// PrisonerEducation hits an education-mode pawn.
		/// </summary>
		internal static bool thingWithComps_PreApplyDamageNeedSkip = false;
		/// <summary>
		/// Pawn behind the damage now being applied to an education-mode prisoner; cleared in
		/// PostApplyDamage_Finalizer.
		/// </summary>
		internal static Pawn attacker;


        [HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(Pawn), "ExposeData")]
		private static void ExposeData_Prefix(ref Pawn __instance){
			try{
				// ExposeData runs in every Scribe mode. Only the saving pass swaps values here,
				// and the finalizer swaps them back in that same pass.
				if (Scribe.mode == LoadSaveMode.Saving){
					if (__instance != null) {
						if (LoserCatalog.loserDictionary != null && LoserCatalog.loserDictionary.ContainsKey(__instance.thingIDNumber)) {
							if (LoserCatalog.loserDictionary[__instance.thingIDNumber].defeat) {
								//origin
								factionInt(__instance) = LoserCatalog.loserDictionary[__instance.thingIDNumber].origin;
								//RecordDefOf.TimeAsColonistOrColonyAnimal
								if (__instance.records != null) {
									// Zeroed only when positive; the real value was cached earlier
									// by the SaveGame prefix.
									if (__instance.records.GetAsInt(RecordDefOf.TimeAsColonistOrColonyAnimal) > 0) {
										records(__instance.records)[RecordDefOf.TimeAsColonistOrColonyAnimal] = 0;
									}
								}
								//Recruitable
								if (__instance.guest != null) {
									__instance.guest.Recruitable = false;
								}
							}
						}
					}
				}
			}
			catch (Exception ex){
				Log.Warning(" threw exception in Patch_Pawn.ExposeData_Prefix " + ex.ToString());
			}
		}

        [HarmonyFinalizer]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(Pawn), "ExposeData")]
		private static void ExposeData_Finalizer(Pawn __instance){
			try{
				// As a finalizer this runs even if ExposeData throws, so the live pawn gets its
				// values back.
				if (Scribe.mode == LoadSaveMode.Saving) {
					if (__instance != null) {
						if (LoserCatalog.loserDictionary != null && LoserCatalog.loserDictionary.ContainsKey(__instance.thingIDNumber)) {
							if (LoserCatalog.loserDictionary[__instance.thingIDNumber].defeat) {
								//Restore faction
								factionInt(__instance) = LoserCatalog.loserDictionary[__instance.thingIDNumber].faction;
								//RecordDefOf.TimeAsColonistOrColonyAnimal
								if(LoserCatalog.loserDictionary[__instance.thingIDNumber].recordsTimeAsColonistOrColonyAnimal != 0f){
									// A cached value of 0 counts as nothing cached, so the record
									// keeps whatever the prefix left.
									records(__instance.records)[RecordDefOf.TimeAsColonistOrColonyAnimal] = LoserCatalog.loserDictionary[__instance.thingIDNumber].recordsTimeAsColonistOrColonyAnimal;
								}
								//Recruitable
								if (__instance.guest != null) {
									// The Recruitable setter patch accepts true here because the
									// entry is defeated.
									__instance.guest.Recruitable = true;
								}
							}
						}
					}
				}

				// For a save written through the prefix, the loaded factionInt is the origin
				// faction that was written out.
				if (Scribe.mode == LoadSaveMode.PostLoadInit) {
					if (__instance != null) {
						if (LoserCatalog.loserDictionary != null && LoserCatalog.loserDictionary.ContainsKey(__instance.thingIDNumber)){
							if (LoserCatalog.loserDictionary[__instance.thingIDNumber].defeat) {
								//ConverData
								if (!LoserCatalog.loserDictionary[__instance.thingIDNumber].dataConverted) {
									// Done once per entry: origin becomes the first live faction
									// whose def name matches the loaded faction's def name, so a
									// loaded faction of def X maps to the first faction of def X
									// in the faction manager.
									LoserCatalog.loserDictionary[__instance.thingIDNumber].origin =
										Find.FactionManager.AllFactions.Where(x => x?.def?.defName == factionInt(__instance)?.def?.defName).FirstOrDefault();
									LoserCatalog.loserDictionary[__instance.thingIDNumber].dataConverted = true;
								}
								//Restore faction
								factionInt(__instance) = LoserCatalog.loserDictionary[__instance.thingIDNumber].faction;
								//RecordDefOf.TimeAsColonistOrColonyAnimal
								if(LoserCatalog.loserDictionary[__instance.thingIDNumber].recordsTimeAsColonistOrColonyAnimal != 0f){
									records(__instance.records)[RecordDefOf.TimeAsColonistOrColonyAnimal] = LoserCatalog.loserDictionary[__instance.thingIDNumber].recordsTimeAsColonistOrColonyAnimal;
								}
								//Recruitable
								if (__instance.guest != null) {
									__instance.guest.Recruitable = true;
								}
							}
						}
					}
				}
			}
			catch (Exception ex){
				Log.Warning(" threw exception in Patch_Pawn.ExposeData_Finalizer " + ex.ToString());
			}
		}

        [HarmonyFinalizer]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(Pawn), "SetFaction")]
		private static void SetFaction_Finalizer(ref Pawn __instance, Faction ___factionInt){
			// For defeated entries, each faction change made through SetFaction is stored so the
			// ExposeData finalizer restores the latest one.
			if (LoserCatalog.loserDictionary.ContainsKey(__instance.thingIDNumber)) {
				if (LoserCatalog.loserDictionary[__instance.thingIDNumber].defeat) {
					LoserCatalog.loserDictionary[__instance.thingIDNumber].faction = ___factionInt;
				}
			}
		}

        [HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(Pawn), "PostApplyDamage")]
		private static void PostApplyDamage_Prefix(DamageInfo dinfo, ref Pawn __instance){
			try{
				// The attacker is recorded for the DropBloodFilth patch only when a pawn deals
				// damage whose armor category is not Sharp to a prisoner held in education mode.
				if (__instance.IsPrisoner) {
					if (__instance.guest != null) {
						if (__instance.guest.interactionMode != null) {
							if (__instance.guest.interactionMode.defName == KUKKOLO_DefOf.KUKKOLO_EducationMode.defName) {
								if (dinfo.Instigator is Pawn) {
									if (dinfo.Def != null) {
										if (dinfo.Def.armorCategory != null) {
											if (dinfo.Def.armorCategory.defName != DamageArmorCategoryDefOf.Sharp.defName) {
												attacker = dinfo.Instigator as Pawn;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex){
				Log.Warning(" threw exception in Patch_Pawn.PostApplyDamage_Prefix " + ex.ToString());
			}
		}

        [HarmonyFinalizer]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(Pawn), "PostApplyDamage")]
		private static void PostApplyDamage_Finalizer(DamageInfo dinfo, float totalDamageDealt, Pawn __instance){
			// Cleared first, so the attacker from the prefix covers only this one damage call.
			attacker = null;
			// A recapture needs several things at once: an entry ready but not done, a High danger
			// rating on the map, a colonist instigator, and a victim from a non-player faction
			// hostile to the player.
			if (LoserCatalog.loserDictionary.Values.Any(x => x.readyRecapture && !x.doneRecapture)) {
				if(__instance.Map != null){
					if(__instance.Map.dangerWatcher != null){
						if(__instance.Map.dangerWatcher.DangerRating == StoryDanger.High){
							if (dinfo.Instigator is Pawn) {
								if (__instance.Faction != null) {
									if (__instance.Faction.def != null) {
										if (__instance.Faction != Faction.OfPlayer) {
											if (__instance.Faction.RelationKindWith(Faction.OfPlayer) == FactionRelationKind.Hostile) {
												Pawn pawn = (Pawn)dinfo.Instigator;
												if (pawn.RaceProps != null) {
													if(pawn.guest != null){
														if(Tool.IsColonist(pawn)){
															if(__instance.Map.listerThings != null){
																if(__instance.Map.listerThings.AllThings != null){
																	// Counts corpses whose pawn's faction def matches
																	// the victim's and whose Age is under 60000 ticks,
																	// one in-game day. Two or more are needed.
																	int tainted_investor_count = __instance.Map.listerThings.AllThings
																		.Where(x => x != null)
																		.Where(x => x is Corpse)
																		.Cast<Corpse>()
																		.Where(y => y.InnerPawn != null)
																		.Where(y => y.InnerPawn.Faction != null)
																		.Where(y => y.InnerPawn.Faction.def != null)
																		.Where(y => y.InnerPawn.Faction.def.defName == __instance.Faction.def.defName)
																		.Where(y => y.Age < 60000)
																		.Count();
																	if(tainted_investor_count >= 2){
																		// Takes the first ready, not-done entry. An empty
																		// match yields the default key 0, which the next
																		// check rejects.
																		int thingIDNumber = LoserCatalog.loserDictionary
																			.Where(x => x.Value.readyRecapture && !x.Value.doneRecapture)
																			.FirstOrDefault().Key;
																		if(thingIDNumber != 0){
																			Pawn RecaptureMan = PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Where(x => x.thingIDNumber == thingIDNumber).FirstOrDefault();
																			if(RecaptureMan != null){
																				Thing MyMapOwner = Tool.GetMyOwnerOrMe(RecaptureMan);
																				// Recapture starts only if Tool.GetMyOwnerOrMe for
																				// that pawn gives a thing on the victim's map.
																				if(MyMapOwner != null && MyMapOwner.Map == __instance.Map){
																					Tool.OperationRecapture(RecaptureMan);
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
										}
									}
								}
							}
						}
					}
				}
			}
		}

        [HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(Pawn), "PreApplyDamage", new Type[]{typeof(DamageInfo), typeof(bool)}, new ArgumentType[]{ArgumentType.Ref, ArgumentType.Out})]
		private static void PreApplyDamage_Prefix(DamageInfo dinfo, ref Pawn __instance){
			try{
				if(__instance != null){
					// The flag is set when the victim is in education mode and the instigator's
					// current job is PrisonerEducation. While it is set, the
					// ThingWithComps.PreApplyDamage prefix skips that method.
					if(__instance.guest != null && __instance.guest.interactionMode != null && __instance.guest.interactionMode.defName == KUKKOLO_DefOf.KUKKOLO_EducationMode.defName){
						if(dinfo.Instigator as Pawn != null){
							Pawn pawn = (Pawn)dinfo.Instigator;
							if(pawn.CurJob != null && pawn.CurJob?.def?.defName == KUKKOLO_DefOf.KUKKOLO_PrisonerEducation.defName){
								thingWithComps_PreApplyDamageNeedSkip = true;
							}
						}
					}
				}
			}
			catch(Exception ex){
				Log.Warning(" threw exception in Patch_Pawn.PreApplyDamage_Prefix " + ex.ToString());
			}
		}

        [HarmonyFinalizer]
		[HarmonyPriority(int.MinValue)]
		[HarmonyPatch(typeof(Pawn), "PreApplyDamage", new Type[]{typeof(DamageInfo), typeof(bool)}, new ArgumentType[]{ArgumentType.Ref, ArgumentType.Out})]
		private static void PreApplyDamage_Finalizer(){
            // Cleared after every PreApplyDamage call, including one that throws, so the skip does
            // not carry into later damage.
            thingWithComps_PreApplyDamageNeedSkip = false;
		}
	}
}
