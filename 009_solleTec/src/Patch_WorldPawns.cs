/*
 * Adjusts pawns before they are handed to the world. An unsecured prisoner, or a guest not of the
 * player faction, may be the accepter of an ongoing KUKKOLO_DuressRequest quest for a faction
 * hostile to the player. In that case the quest surrenders and nothing else is changed. Otherwise,
 * a living catalog pawn that is neither accepted nor already force-kept is kept forever and marked
 * recaptured.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace solleTec
{
	[HarmonyPatch(typeof(WorldPawns))]
	internal class Patch_WorldPawns
	{
		// 篡改世界是否保存俘虏
		[HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(WorldPawns), nameof(WorldPawns.PassToWorld))]
		private static void PassToWorld_Prefix(Pawn pawn, ref PawnDiscardDecideMode discardMode)
		{
			try
			{
				if (pawn == null)
				{
					return;
				}

				// Skipped on the entry screen, where no game is running.
				if (Current.ProgramState == ProgramState.Entry)
				{
					return;
				}

				// Pawns already held by a world object, such as a caravan, are left as they are.
				if (!(pawn.ParentHolder is WorldObject))
				{
					if (pawn.guest != null)
					{
						if ((pawn.guest.GuestStatus == GuestStatus.Guest && (pawn.Faction == null || pawn.Faction != Faction.OfPlayer)) || (pawn.mindState != null && pawn.jobs != null && !pawn.guest.PrisonerIsSecure))
						{
							List<Quest> quests = Find.QuestManager.QuestsListForReading.Where(x => x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing).ToList();
							foreach (Quest quest in quests)
							{
								if (quest != null && quest.AccepterPawn != null && quest.AccepterPawn.Faction != null && !(quest.AccepterPawn.Faction != null && quest.AccepterPawn.Faction.IsPlayer) && quest.AccepterPawn.Faction.HostileTo(Faction.OfPlayer) && quest.AccepterPawn != null && quest.AccepterPawn.thingIDNumber == pawn.thingIDNumber)
								{
									KUKKOLO_DuressRequest.Surrender(quest, true);
									// Returning here also skips the keep-forever check below.
									return;
								}
							}
						}
					}


					// The ForcefullyKeptPawns test stops pawns that are already kept from being
					// marked again. The recaptured flag set here is one of the three conditions
					// that GetValidCandidatesToRedress_Postfix filters on.
					if (!pawn.Dead && LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber) && !LoserCatalog.loserDictionary[pawn.thingIDNumber].accepted && !Find.WorldPawns.ForcefullyKeptPawns.Where(x => x != null && x.thingIDNumber == pawn.thingIDNumber).Any())
					{
						// KeepForever overrides the caller's discard mode, so the world will not
						// discard this pawn.
						discardMode = PawnDiscardDecideMode.KeepForever;
						LoserCatalog.loserDictionary[pawn.thingIDNumber].recaptured = true;
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Warning(" threw exception in Patch_WorldPawns.PassToWorld_Prefix " + ex.ToString());
			}
		}
	}
}
