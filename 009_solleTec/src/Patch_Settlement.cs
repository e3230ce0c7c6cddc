/*
 * Changes a settlement's caravan options when the caravan carries the hostile accepter of an
 * ongoing duress quest whose faction owns that settlement. Both postfixes take the first matching
 * quest and return. The float-menu postfix removes the offer-gifts entries and puts the
 * repatriation options first. The gizmo postfix removes the offer-gifts command and appends one
 * that calls Surrender on that quest.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;

namespace solleTec
{
    [HarmonyPatch(typeof(Settlement))]
    internal class Patch_Settlement
    {
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(Settlement), "GetFloatMenuOptions")]
        static void GetValidCandidatesToRedress_Postfix(Caravan caravan, ref IEnumerable<FloatMenuOption> __result, Settlement __instance)
        {
            // A null result is left alone, so no options are added in that case.
            if (__result != null)
            {
                foreach (Quest q in from x in Find.QuestManager.QuestsListForReading
                                    where x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing
                                    select x)
                {
                    if (q != null && q.AccepterPawn != null && q.AccepterPawn.Faction != null && !q.AccepterPawn.Faction.IsPlayer && q.AccepterPawn.Faction.HostileTo(Faction.OfPlayer) && q.AccepterPawn.Faction == __instance.Faction && caravan.PawnsListForReading.Any(x => x.thingIDNumber == q.AccepterPawn.thingIDNumber))
                    {
                        List<FloatMenuOption> floatRequiringExalting = __result.ToList();
                        // Gift offers are matched by translated label and removed so gifting
                        // cannot be used while the prisoner is present.
                        floatRequiringExalting.RemoveAll(x => x.Label == "OfferGifts".Translate());
                        List<FloatMenuOption> newfloatOption = KUKKOLO_CaravanArrivalAction_RepatriationPrisoner.GetFloatMenuOptions(caravan, __instance).ToList();
                        // Inserting from last to first keeps the new options in order: new [A, B]
                        // before existing [X] gives [B, X], then [A, B, X].
                        for (int i = newfloatOption.Count() - 1; i >= 0; i--)
                        {
                            floatRequiringExalting.Insert(0, newfloatOption[i]);
                        }
                        __result = floatRequiringExalting;
                        return;
                    }
                }

            }
        }

        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(Settlement), "GetCaravanGizmos")]
        static void GetCaravanGizmos_Postfix(Caravan caravan, ref IEnumerable<Gizmo> __result, Settlement __instance)
        {
            if (__result != null)
            {
                foreach (Quest q in from x in Find.QuestManager.QuestsListForReading
                                    where x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing
                                    select x)
                {
                    if (q != null && q.AccepterPawn != null && q.AccepterPawn.Faction != null && !q.AccepterPawn.Faction.IsPlayer && q.AccepterPawn.Faction.HostileTo(Faction.OfPlayer) && q.AccepterPawn.Faction == __instance.Faction && caravan.PawnsListForReading.Any(x => x.thingIDNumber == q.AccepterPawn.thingIDNumber))
                    {
                        List<Gizmo> floatRequiringExalting = __result.ToList();
                        for (int i = floatRequiringExalting.Count() - 1; i >= 0; i--)
                        {
                            // Only Command_Action gizmos whose label equals the translated
                            // offer-gifts text are removed; iterating backward keeps indexes valid
                            // during removal.
                            if (floatRequiringExalting[i] is Command_Action && (floatRequiringExalting[i] as Command_Action).defaultLabel == "CommandOfferGifts".Translate())
                            {
                                floatRequiringExalting.Remove(floatRequiringExalting[i]);
                            }
                        }
                        Command_Action action = new Command_Action()
                        {
                            icon = ContentFinder<Texture2D>.Get("UI/Commands/OfferGifts"),
                            defaultLabel = "KUKKOLO_RepatriationPrisonerGizmo_defaultLabel".Translate(),
                            defaultDesc = "KUKKOLO_RepatriationPrisonerGizmo_defaultLabel".Translate(),
                            action = delegate
                                {
                                    // Calls Surrender with its default arguments, unlike the pod
                                    // and banish paths, which pass explicit flags.
                                    KUKKOLO_DuressRequest.Surrender(q);
                                                                       
                                }
                        };
                        floatRequiringExalting.Add(action);
                        __result = floatRequiringExalting;
                        return;

                    }
                }
            }
        }
    }
}
