/*
 * Spawns the recapture raiders and arranges them into one lord. Each generated raider is given the
 * Wimp trait, the Grit hediff, a speed trait and, where the rules allow, a breaching weapon. Under
 * some conditions it also gets a GoJuice high with an overdose. The spawned pawns are delivered by
 * the arrival mode. A null return tells the incident worker to fall back to default generation.
 * The curve and the override decide how many breachers a raid needs and its minimum points.
 */
using RimWorld;
using Verse;
using UnityEngine;
using Verse.AI.Group;
using System.Collections.Generic;
using System.Linq;
namespace solleTec
{
	public class KUKKOLO_RaidStrategyWorker_ImmediateAttackRecapture : RaidStrategyWorker_WithRequiredPawnKinds
	{
		/// <summary>
		/// Minimum breacher count by raid points, interpolated. 600 points falls halfway between
		/// (200,1) and (1000,3), giving 2.
		/// </summary>
		internal static SimpleCurve MinGoodBreachersFromPointCurve = new SimpleCurve
		{
			{
				new CurvePoint(0f, 1f),
				true
			},
			{
				new CurvePoint(200f, 1f),
				true
			},
			{
				new CurvePoint(1000f, 3f),
				true
			},
			{
				new CurvePoint(4000f, 4f),
				true
			}
		};
		public override List<Pawn> SpawnThreats(IncidentParms parms)
		{
			// Without a pawn kind nothing is generated and null is returned.
			if (parms.pawnKind != null)
			{
				var pawns = new List<Pawn>();
				// This flag is shared across the loop. Once a monopoly marker clears it, no later
				// raider in the batch gets a replacement weapon.
				var can_spawn_explosive_weapon = true;
				for (int i = 0; i < parms.pawnCount; i++)
				{
					// The request carries a trait list holding Wimp. BiocodeApparelChance is then
					// set to 1, overriding the chance passed in from the parms.
					var pawnGenerationRequest = new PawnGenerationRequest(parms.pawnKind, parms.faction, PawnGenerationContext.NonPlayer, -1, false, false, false, 
						true, true, 1f, false, true, false, def.pawnsCanBringFood, true, false, false, false, false,
						parms.biocodeWeaponsChance, parms.biocodeApparelChance, null, 1f, null, null, null, new List<TraitDef>
						{
							TraitDefOf.Wimp
						}) {
						BiocodeApparelChance = 1f
					};
					var raider = PawnGenerator.GeneratePawn(pawnGenerationRequest);
					if (raider != null && raider.Faction != null)
					{
						if (raider.Faction.def != null)
						{
							raider.guest.Recruitable = false;
							
							Tool.AddHediff(raider, KUKKOLO_DefOf.KUKKOLO_Grit);
							
							if (can_spawn_explosive_weapon && raider.equipment != null &&
							    raider.equipment.Primary != null  && raider.equipment.Primary.def != null)
							{
								if ((int)raider.Faction.def.techLevel >= 4)
								{
									var equipment = raider.equipment.Primary;
									// The primary weapon is swapped for a normal-quality frag
									// grenade unless it already is one or breaches well. Breaching
									// well means a reusable ranged weapon whose first verb is
									// flagged as a building destroyer and whose projectile damage
									// harms health, with building factor times impassable factor
									// of at least 2. Factors of 1.5 and 1 give 1.5, so that weapon
									// is replaced.
									if (KUKKOLO_DefOf.Weapon_GrenadeFrag != null && KUKKOLO_DefOf.Weapon_GrenadeFrag.weaponTags[0] == "ThisIsMonopolized")
									{
										can_spawn_explosive_weapon = false;
									} else if (equipment.def.defName != "Weapon_GrenadeFrag" && 
									           (!equipment.def.IsRangedWeapon ||
									            equipment.def.Verbs[0] == null || 
									            typeof(Verb_ShootOneUse).IsAssignableFrom(equipment.def.Verbs[0].verbClass) ||
									            !equipment.def.Verbs[0].ai_IsBuildingDestroyer ||
									            equipment.def.Verbs[0].defaultProjectile == null ||
									            equipment.def.Verbs[0].defaultProjectile.projectile == null ||
									            equipment.def.Verbs[0].defaultProjectile.projectile.damageDef == null ||
									            !equipment.def.Verbs[0].defaultProjectile.projectile.damageDef.harmsHealth ||
									            equipment.def.Verbs[0].defaultProjectile.projectile.damageDef.buildingDamageFactor * 
									            equipment.def.Verbs[0].defaultProjectile.projectile.damageDef.
										            buildingDamageFactorImpassable < 2f))
									{
										var weapon = Tool.CreateWeapon(KUKKOLO_DefOf.Weapon_GrenadeFrag, null,
											QualityCategory.Normal);
										if (weapon != null)
										{
											raider.equipment.DestroyEquipment(equipment);
											raider.equipment.AddEquipment(weapon);
										}
									}
								} else if ((int)raider.Faction.def.techLevel < 4)
								{
									var can_spawn_melee_weapon = true;
									var equipment = raider.equipment.Primary;
									if (KUKKOLO_DefOf.MeleeWeapon_BreachAxe != null && KUKKOLO_DefOf.MeleeWeapon_BreachAxe.weaponTags[0] == "ThisIsMonopolized")
									{
										can_spawn_explosive_weapon = false;
										can_spawn_melee_weapon = false;
									} else if (equipment.def.defName != "MeleeWeapon_BreachAxe")
									{
										// Ranged weapons at this tech level skip the check below,
										// so they always get the axe.
										if (equipment.def.IsWeapon && !equipment.def.IsRangedWeapon)
										{
											// tool power per maneuver def
											var dicManeuverDefLastPower = new Dictionary<ManeuverDef, float>();
											foreach (var tool in equipment.def.tools)
											{
												foreach (var maneuver in tool.Maneuvers)
												{
													// When several tools share a maneuver, the last
													// tool's power overwrites the earlier ones.
													dicManeuverDefLastPower[maneuver] = tool.power;
												}
											}
											// looking for a maneuver that already breaches well
											foreach (var maneuver in dicManeuverDefLastPower)
											{
												// The weapon is kept when any melee-attack
												// maneuver's power times both building damage
												// factors exceeds 56.25. Power 20 with factors 3 and
												// 1 gives 60, so no axe is given.
												if (maneuver.Key != null && maneuver.Key.verb != null &&
												    maneuver.Key.verb.meleeDamageDef != null && 
												    typeof(Verb_MeleeAttack).IsAssignableFrom(
													    maneuver.Key.verb.verbClass) &&
												    maneuver.Value * maneuver.Key.verb.meleeDamageDef.buildingDamageFactor *
												    maneuver.Key.verb.meleeDamageDef.buildingDamageFactorImpassable >
												    56.25f)
												{
													can_spawn_melee_weapon = false;
													break;
												}
											}
										}

										if (can_spawn_melee_weapon)
										{
											// The axe's quality comes from GenerateQualityReward,
											// while the ranged grenade is always Normal.
											var weapon = Tool.CreateWeapon(KUKKOLO_DefOf.MeleeWeapon_BreachAxe, null,
												QualityUtility.GenerateQualityReward());
											if (weapon != null)
											{
												raider.equipment.DestroyEquipment(equipment);
												raider.equipment.AddEquipment(weapon);
											}
										}
									}
								}
							}

							if (parms.faction.def.modContentPack != null &&
							    parms.faction.def.modContentPack.IsOfficialMod)
							{
								// apply GoJuice high
								if (parms.target.PlayerPawnsForStoryteller.Any(x =>x != null &&
								        x.kindDef != null && x.kindDef.race != null && x.kindDef.race != null &&
								        x.kindDef.race != null && x.kindDef.race.modContentPack != null &&
								        x.kindDef.race.modContentPack.PackageId.StartsWith("Fablewright".ToLower())) &&
								    !raider.IsTeetotaler() && parms.faction.def != null && raider.health != null && 
								    raider.health.hediffSet != null && 
								    !raider.health.hediffSet.HasHediff(HediffDefOf.GoJuiceHigh))
								{
									var injury = HediffMaker.MakeHediff(HediffDefOf.GoJuiceHigh, raider);
									if (injury != null)
									{
										// add Severity
										injury.Severity = 0.5f;
										
										Tool.AddHediff(raider, injury);

										// add overdose
										var chance_of_overdose = Random.Range(0.18f, 0.35f) /
										                          (raider.ageTracker.CurLifeStage != null &&
										                           raider.ageTracker != null && raider.RaceProps != null
											                          ? raider.BodySize
											                          : 1);
										if (chance_of_overdose > 0f)
										{
											HealthUtility.AdjustSeverity(raider, HediffDefOf.DrugOverdose,
												chance_of_overdose);
										}
									}
								}
							}

							// add speed trait to raider
							if (raider.story != null && raider.story.traits != null && raider.story.traits.allTraits != null)
							{
								// Every raider with a trait set gains SpeedOffset at degree 2.
								var trait = new Trait(TraitDefOf.SpeedOffset, 2, false);
								raider.story.traits.GainTrait(trait, true);
							}
						}
					}

					if (raider != null)
					{
						pawns.Add(raider);
					}
				}

				// Arrival happens here, so the incident worker's fallback arrival only runs when
				// this returns null.
				if (pawns.Any())
				{
					parms.raidArrivalMode.Worker.Arrive(pawns, parms);
					return pawns;
				}
			}

			return null;
		}
		
		protected override bool MatchesRequiredPawnKind(PawnKindDef kind)
		{
			return kind.isGoodBreacher;
		}

		protected override int MinRequiredPawnsForPoints(float pointsTotal, Faction faction)
		{
			// Mechanoids need only 1 breacher. Every other faction, or a null one, reads the curve
			// and rounds.
			if (faction == null || faction != Faction.OfMechanoids)
			{
				return Mathf.RoundToInt(MinGoodBreachersFromPointCurve.Evaluate(pointsTotal));
			}
			return 1;
		}

		public override void MakeLords(IncidentParms parms, List<Pawn> pawns)
		{
			Map map = (Map)parms.target;
			pawns.RemoveAll((Pawn x) => x == null);
			// The fastest pawns come first, with ties broken by higher Construction. Pawns without
			// that skill sort last through int.MinValue.
			var pawnsOrdered = pawns.OrderByDescending(x => x.GetStatValue(StatDefOf.MoveSpeed))
				.ThenByDescending(x => x.skills != null && x.skills.skills != null && x.skills.GetSkill(SkillDefOf.Construction) != null ? x.skills.GetSkill(SkillDefOf.Construction).Level : int.MinValue).ToList();
			// The raid seed is passed as 0, and all pawns join one lord.
			LordJob lordJob = this.MakeLordJob(parms, map, pawnsOrdered, 0);
			Lord lord = LordMaker.MakeNewLord(parms.faction, lordJob, map, pawnsOrdered);
			lord.inSignalLeave = parms.inSignalEnd;
			QuestUtility.AddQuestTag(lord, parms.questTag);
			if (DebugViewSettings.drawStealDebug && parms.faction.HostileTo(Faction.OfPlayer))
			{
				Log.Message(string.Concat(new object[]
				{
					"Market value threshold to start stealing (raiders=",
					lord.ownedPawns.Count,
					"): ",
					StealAIUtility.StartStealingMarketValueThreshold(lord),
					" (colony wealth=",
					map.wealthWatcher.WealthTotal,
					")"
				}));
			}
		}
		protected override LordJob MakeLordJob(IncidentParms parms, Map map, List<Pawn> pawns, int raidSeed)
		{
			Pawn controllerPawn = parms.controllerPawn;
			
			return new KUKKOLO_LordJob_OperationRecapture(parms.faction, true, parms.canTimeoutOrFlee, false, true, true,
				true, false, controllerPawn);
		}

		public override float MinimumPoints(Faction faction, PawnGroupKindDef groupKind)
		{
			if (faction?.def != null && faction.def.pawnGroupMakers != null && 
			    PawnGroupKindDefOf.Combat?.Worker != null)
			{
				// Uses the faction's first Combat group maker. Without one, or without the defs
				// needed, the minimum falls back to 800 points.
				var pawnGroupMaker = faction.def.pawnGroupMakers.Where(x => x != null && x.kindDef == PawnGroupKindDefOf.Combat).FirstOrDefault();
				if (pawnGroupMaker != null)
				{
					return PawnGroupKindDefOf.Combat.Worker.MinPointsToGenerateAnything(pawnGroupMaker, faction.def);
				}
			}
			return 800f;
		}
	}
}
