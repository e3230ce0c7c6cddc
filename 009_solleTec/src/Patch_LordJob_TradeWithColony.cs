/*
 * Harmony postfix on LordJob_TradeWithColony.CreateGraph that changes the transition for a trader
 * caravan leaving. It adds a pre-action that may show a confirmation box naming another faction
 * with a pending recapture entry in LoserCatalog. It also replaces the wait on that transition's
 * tick trigger with a random duration.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Linq;
using Verse;
using Verse.AI.Group;

namespace solleTec
{
    [HarmonyPatch(typeof(LordJob_TradeWithColony))]
    class Patch_LordJob_TradeWithColony
    {
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(LordJob_TradeWithColony), "CreateGraph")]
        private static void CreateGraph_Prefix(ref StateGraph __result, Faction ___faction, Lord ___lord)
        {
            // The graph is left unchanged when any part needed to find the leaving transition is
            // missing.
            if (__result == null || __result.transitions == null || ___faction == null || ___faction.Name == null || ___lord == null)
            {
                return;
            }
            // The leaving transition is found by its message pre-action, whose text must equal the
            // translated leaving message for this faction's name; if none matches, nothing is
            // changed.
            Transition t = __result.transitions.Where(x => x.preActions != null && x.preActions.Where(y => y is TransitionAction_Message).Cast<TransitionAction_Message>().Any(z => z.message == "MessageTraderCaravanLeaving".Translate(___faction.Name))).FirstOrDefault();

            if (t != null)
            {
                Action action = delegate
                {
                    // This is checked when the transition fires, not when the graph is built: no
                    // box is shown if the faction is hostile or the map's danger rating is High.
                    if(___faction != null && ___faction.PlayerRelationKind != FactionRelationKind.Hostile && ___lord != null && ___lord.Map != null && ___lord.Map.dangerWatcher != null && ___lord.Map.dangerWatcher.DangerRating != StoryDanger.High)
                    {
                        // Takes the origin of the first catalog entry that is ready for recapture,
                        // not yet recaptured, and from a faction other than this trader's.
                        Faction loser = LoserCatalog.loserDictionary.Values.Where(x => x.readyRecapture == true && x.doneRecapture == false && x.origin != ___faction).Select(x => x.origin).FirstOrDefault();
                        if(loser != null)
                        {
                            // The confirm callback does nothing; the box only shows the text
                            // naming both factions.
                            Find.WindowStack.Add(Dialog_MessageBox.CreateConfirmation("KUKKOLO_CautionFromTrader".Translate(___faction.Name, loser.Name), delegate
                            {
                                return;
                            }, true));
                        }
                    }
                    return;
                };
                t.AddPreAction(new TransitionAction_Custom(action));


                // Only the first tick trigger on the transition is changed.
                Trigger_TicksPassed Trigger_TicksPassed = t.triggers.Where(x => x is Trigger_TicksPassed).FirstOrDefault() as Trigger_TicksPassed;
                if(Trigger_TicksPassed != null)
                {
                    System.Reflection.FieldInfo field = AccessTools.Field(typeof(Trigger_TicksPassed), "duration");
                    if(field != null)
                    {
                        // Sets the private duration field to a value between 9000 and 15000 ticks,
                        // roughly 3.6 to 6 in-game hours at 2500 ticks per hour.
                        field.SetValue(Trigger_TicksPassed, Rand.Range(9000, 15000));
                    }
                }


            }
        }

    }
}
