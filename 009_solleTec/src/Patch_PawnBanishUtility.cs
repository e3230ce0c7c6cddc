/*
 * Replaces the banish confirmation for a caravan pawn who is the hostile accepter of an ongoing
 * duress quest. The replacement dialog calls Surrender on the quest before banishing the pawn and
 * running the caller's callback. Returning false skips the original dialog.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using System;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;

namespace solleTec
{
	[HarmonyPatch(typeof(PawnBanishUtility))]
	class Patch_PawnBanishUtility
	{
		[HarmonyPrefix]
		[HarmonyPriority(int.MaxValue)]
		[HarmonyPatch(typeof(PawnBanishUtility), "ShowBanishPawnConfirmationDialog")]
		static bool ShowBanishPawnConfirmationDialog_Prefix(Pawn pawn, Action onConfirm)
        {
            try
            {
				if (pawn != null)
				{
					// Only pawns held directly by a caravan are considered; any other pawn gets
					// the normal dialog.
					Caravan caravan = pawn.ParentHolder as Caravan;
					
					if (caravan != null)
					{
						
						
						foreach (Quest q in from x in Find.QuestManager.QuestsListForReading
											where x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing
											select x)
						{
							// The quest's accepter must share the banished pawn's faction and be
							// in this caravan, matched by thingIDNumber.
							if (q != null && q.AccepterPawn != null && q.AccepterPawn.Faction != null && !q.AccepterPawn.Faction.IsPlayer && q.AccepterPawn.Faction.HostileTo(Faction.OfPlayer) && q.AccepterPawn.Faction == pawn.Faction && caravan.PawnsListForReading.Any(x => x.thingIDNumber == q.AccepterPawn.thingIDNumber))
							{
								Dialog_MessageBox window = Dialog_MessageBox.CreateConfirmation(PawnBanishUtility.GetBanishPawnDialogText(pawn),delegate
								{
									// Surrender runs before Banish, inside the confirm handler, so
									// cancelling the dialog changes nothing.
									KUKKOLO_DuressRequest.Surrender(q, true);
									PawnBanishUtility.Banish(pawn, -1);
									Action confirm = onConfirm;
									if (confirm == null)
									{
										return;
									}
									confirm();
								}, true, null, WindowLayer.Dialog);
								Find.WindowStack.Add(window);
								// The first matching quest wins; false prevents the original
								// dialog from also appearing.
								return false;
							}
						}
					}					
				}
				return true;
			}
            catch (Exception ex)
            {
                Log.Warning(" threw exception in Patch_PawnBanishUtility.ShowBanishPawnConfirmationDialog_Prefix " + ex.ToString());
                return true;
            }
        }
	}
}
