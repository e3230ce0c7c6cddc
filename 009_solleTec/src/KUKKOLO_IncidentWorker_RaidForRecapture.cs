/*
 * Runs a recapture raid. Raid points are resolved first. Strategy and faction are not resolved
 * here, so the caller must already have set them in the parms. TryGenerateRaidInfoPlus briefly
 * rewrites the parms pawn kind's work tags and skills, then spawns pawns through the strategy
 * worker. If the strategy returns null, it falls back to default combat group generation. It
 * restores the pawn kind and generates loot from a points value that may be scaled up.
 * TryExecuteWorker then builds the lords and raises the tutor prompts.
 */
using System;
using RimWorld;
using Verse;
using UnityEngine;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
namespace solleTec
{
	public class KUKKOLO_IncidentWorker_RaidForRecapture : IncidentWorker_Raid
	{
		protected override bool TryExecuteWorker(IncidentParms parms)
		{
			List<Pawn> pawns;
			if (!TryGenerateRaidInfoPlus(parms, out pawns))
			{
				return false;
			}
			Find.StoryWatcher.statsRecord.numRaidsEnemy++;
			parms.target.StoryState.lastRaidFaction = parms.faction;
			// Lords are only made by the strategy when no player-faction pawn controls the raid.
			if (parms.controllerPawn == null || parms.controllerPawn.Faction != Faction.OfPlayer)
			{
				parms.raidStrategy.Worker.MakeLords(parms, pawns);
			}
			LessonAutoActivator.TeachOpportunity(ConceptDefOf.EquippingWeapons, OpportunityType.Critical);
			for (int i = 0; i < pawns.Count; i++)
			{
				Pawn pawn = pawns[i];
				if (pawn.apparel != null)
				{
					// One shield-belt wearer is enough to raise the lesson, so the loop stops at
					// the first match.
					if (pawn.apparel.WornApparel.Any((Apparel ap) => ap.def == ThingDefOf.Apparel_ShieldBelt))
					{
						LessonAutoActivator.TeachOpportunity(ConceptDefOf.ShieldBelts, OpportunityType.Critical);
						break;
					}
				}
			}
			parms.target.StoryState.lastRaidFaction = parms.faction;
			return true;
		}

		public bool TryGenerateRaidInfoPlus(IncidentParms parms, out List<Pawn> pawns, bool debugTest = false)
		{
			pawns = null;
			// Raid points are only filled in from the storyteller default when the parms carry
			// zero or less.
			this.ResolveRaidPoints(parms);
			// TryResolveRaidFaction always returns true here, so this null check is the real test
			// that a faction was supplied.
			if (!this.TryResolveRaidFaction(parms))
			{
				return false;
			}
			if (parms.faction == null || parms.faction.def == null)
			{
				return false;
			}
			PawnGroupKindDef combat = PawnGroupKindDefOf.Combat;
			this.ResolveRaidStrategy(parms, combat);
			this.ResolveRaidArriveMode(parms);
			this.ResolveRaidAgeRestriction(parms);
			if (!debugTest)
			{
				parms.raidStrategy.Worker.TryGenerateThreats(parms);
			}
			if (!debugTest && !parms.raidArrivalMode.Worker.TryResolveRaidSpawnCenter(parms))
			{
				return false;
			}
			parms.points = AdjustedRaidPoints(parms.points, parms.raidArrivalMode, parms.raidStrategy, parms.faction, combat, parms.raidAgeRestriction);
			// This local copy only feeds loot generation. Both multipliers below scale it and
			// leave parms.points unchanged.
			float points = parms.points;
			if (parms.faction.def.modContentPack != null)
			{
				if (parms.faction.def.modContentPack.IsOfficialMod)
				{
					// Counts non-animal player pawns whose race comes from non-official content.
					// Each one adds 10%, capped at double: 3 such pawns give 1.3.
					float lootFactor = Mathf.Min(1f + 
					                      0.1f * parms.target.PlayerPawnsForStoryteller.Count(x => x != null &&
						                      x.kindDef != null && x.kindDef.race != null && x.kindDef.race.race != null &&
						                      !x.kindDef.race.race.Animal &&
						                      x.kindDef.race != null && x.kindDef.race.modContentPack != null &&
						                      !x.kindDef.race.modContentPack.IsOfficialMod), 2f);
					points *= lootFactor;
				}
				if (parms.faction.def.modContentPack.PackageId != null && 
				    !parms.faction.def.modContentPack.PackageId.StartsWith("Fablewright".ToLower()))
				{
					// When the faction's package id lacks the fixed lowercase prefix, each player
					// pawn whose race package has that prefix adds 50%, capped at 4x. Two such
					// pawns give 2.0, and both factors multiply together.
					float lootFactor = Mathf.Min(1f + 
					                      0.5f * parms.target.PlayerPawnsForStoryteller.Count(x => x != null &&
						                      x.kindDef != null && x.kindDef.race != null && x.kindDef.race != null && 
						                      x.kindDef.race.modContentPack != null &&
						                      x.kindDef.race.modContentPack.PackageId.StartsWith("Fablewright".ToLower())), 4f);
					points *= lootFactor;
				}
			}

			// force to be processed
			var requiredWorkTags = (WorkTags)0;
			List<SkillRange> previousSkills = null;
			if (!debugTest && parms.pawnKind != null)
			{
				// Saves the original tags so they can be put back after spawning. Pawn kind defs
				// are shared game data, so any change here affects every later use of that kind.
				requiredWorkTags = parms.pawnKind.requiredWorkTags;
			}
			// Everything below reads parms.pawnKind, so the raid cannot be built without one.
			if (parms.pawnKind == null)
			{
				return false;
			}
			// temporarily override work tags and skills of the pawn kind
			if (parms.pawnKind.skills != null)
			{
				previousSkills = new List<SkillRange>(parms.pawnKind.skills);
			}
			parms.pawnKind.requiredWorkTags = WorkTags.Violent | WorkTags.Hauling;
			var raidSkillRange = new SkillRange();
			// Traverse writes the SkillRange fields by name through reflection.
			var RaidTraverse = Traverse.Create(raidSkillRange);
			// A tech level value of 4 or more gives shooting 5-15, unless the frag grenade def is
			// missing or its first weapon tag is the monopoly marker. Otherwise the kind gets
			// melee 10-20.
			if ((int)parms.faction.def.techLevel >= 4 && 
			    KUKKOLO_DefOf.Weapon_GrenadeFrag != null &&
			    !(KUKKOLO_DefOf.Weapon_GrenadeFrag != null && KUKKOLO_DefOf.Weapon_GrenadeFrag.weaponTags[0] == "ThisIsMonopolized"))
			{
				RaidTraverse.Field("skill").SetValue(SkillDefOf.Shooting);
				RaidTraverse.Field("range").SetValue(new IntRange(5, 15));
			}
			else
			{
				RaidTraverse.Field("skill").SetValue(SkillDefOf.Melee);
				RaidTraverse.Field("range").SetValue(new IntRange(10, 20));
			}
			var constructionSkillRange = new SkillRange();
			var constructionTraverse = Traverse.Create(constructionSkillRange);
			constructionTraverse.Field("skill").SetValue(SkillDefOf.Construction);
			constructionTraverse.Field("range").SetValue(new IntRange(7, 20));
			
			parms.pawnKind.skills = new List<SkillRange>
			{
				raidSkillRange,
				constructionSkillRange
			}; 

			// pawn count
			if (parms.points <= 1000f && parms.pawnKind.combatPower <= 250f)
			{
				parms.pawnCount = Math.Max((int) Mathf.Ceil
					(parms.points / (parms.pawnKind.combatPower == 0f ? 100f :  parms.pawnKind.combatPower)), 4);
			}
			else
			{
				parms.pawnCount = (int) Mathf.Ceil
					(parms.points / (parms.pawnKind.combatPower == 0f ? 100f :  parms.pawnKind.combatPower));
			}
			pawns = parms.raidStrategy.Worker.SpawnThreats(parms);
			// A null result means the strategy spawned nothing, so default group generation and
			// arrival take over.
			if (pawns == null)
			{
				PawnGroupMakerParms defaultPawnGroupMakerParms =
					IncidentParmsUtility.GetDefaultPawnGroupMakerParms(combat, parms, false);
				pawns = PawnGroupMakerUtility.GeneratePawns(defaultPawnGroupMakerParms, true).ToList<Pawn>();
				if (pawns.Count == 0)
				{
					if (debugTest)
					{
						Log.Error("Got no pawns spawning raid from parms " + parms);
					}
					return false;
				}
				if (!debugTest)
				{
					parms.raidArrivalMode.Worker.Arrive(pawns, parms);
				}
			}

			// Restores the saved tags. In a debug test run, the Violent and Hauling override is
			// left in place.
			if (!debugTest && parms.pawnKind != null)
			{
				// safely return WorkTags
				parms.pawnKind.requiredWorkTags = requiredWorkTags;
			}

			// The skills list was just replaced with a new list, so this branch runs and puts back
			// the copy saved earlier, which may be null.
			if (parms.pawnKind.skills != null)
			{
				// safely return SkillRange
				parms.pawnKind.skills = previousSkills;
			}

			if (debugTest)
			{
				parms.target.StoryState.lastRaidFaction = parms.faction;
				return true;
			}
			// Loot uses the scaled local points, not parms.points.
			GenerateRaidLoot(parms, points, pawns);
			return true;
		}

		protected override string GetLetterLabel(IncidentParms parms)
		{
			return null;
		}

		protected override LetterDef GetLetterDef()
		{
			return null;
		}

		protected override string GetLetterText(IncidentParms parms, List<Pawn> pawns)
		{
			return null;
		}

		protected override string GetRelatedPawnsInfoLetterText(IncidentParms parms)
		{
			return null;
		}

		protected override void ResolveRaidPoints(IncidentParms parms)
		{
			if (parms.points <= 0f)
			{
				parms.points = StorytellerUtility.DefaultThreatPointsNow(parms.target);
			}
		}

		/// <summary>
		/// Deliberately empty, so the raid strategy already set on the parms is kept.
		/// </summary>
		public override void ResolveRaidStrategy(IncidentParms parms, PawnGroupKindDef groupKind)
		{
			// do nothing
		}
		
		protected override bool TryResolveRaidFaction(IncidentParms parms)
		{
			return true;
		}
	}
}
