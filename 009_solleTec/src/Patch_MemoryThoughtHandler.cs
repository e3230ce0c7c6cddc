/*
 * Filters and classifies memories as a pawn gains them, and hands the classification from the
 * prefix to the postfix through __state. The prefix runs first and blocks strong positive social
 * memories about pawns listed as enemies of a catalogued pawn. If the pawn carries the Crack of
 * Unwaveringly Loyal hediff, the prefix also labels the thought as new or repeated, and anything
 * else as Unrelated. The postfix runs last and turns a sufficiently negative labelled thought into
 * crack progression through Tool.ProgressionOfCrack. It adds a first-time bonus when a recapture
 * is pending or when a hostile duress quest is held by this pawn.
 */
using HarmonyLib;
using System;
using System.Linq;
using Verse;
using UnityEngine;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;
using Verse.Grammar;
using Verse.Noise;
using RimWorld;
using static HarmonyLib.Code;

namespace solleTec
{
    [HarmonyPatch(typeof(MemoryThoughtHandler))]
    internal class Patch_MemoryThoughtHandler
    {
        [HarmonyPrefix]
        [HarmonyPriority(int.MaxValue)]
        [HarmonyPatch(typeof(MemoryThoughtHandler), "TryGainMemory", new Type[] { typeof(Thought_Memory), typeof(Pawn) })]
        private static bool TryGainMemory_Prefix(Thought_Memory newThought, ref MemoryThoughtHandler __instance, ref Pawn ___pawn, out MemoryType __state)
        {
            try
            {
                bool canDo = true;
                if (newThought != null && newThought.def != null && newThought.def.stages != null && ___pawn != null)
                {
                    // Only catalogued pawns are filtered here, and the defeat flag is not
                    // required.
                    if (LoserCatalog.loserDictionary.ContainsKey(___pawn.thingIDNumber) && newThought is Thought_MemorySocial d)
                    {
                        // The threshold is inclusive: an offset of 100 is blocked, while 99
                        // passes.
                        if (d.opinionOffset >= 100 && d.otherPawn != null)
                        {
                            bool canGo = true;
                            foreach (int enemyID in LoserCatalog.loserDictionary[___pawn.thingIDNumber].enmaID)
                            {
                                // ID match is checked first. canGo stops the name scan once an ID
                                // has matched.
                                if (enemyID == d.OtherPawn().thingIDNumber)
                                {
                                    canDo = false;
                                    canGo = false;
                                    break;
                                }
                            }
                            if (canGo && d.OtherPawn().Name != null)
                            {
                                foreach (string enemyName in LoserCatalog.loserDictionary[___pawn.thingIDNumber].enmaName)
                                {
                                    // Names are compared by full name. A different pawn with the
                                    // same full name is blocked as well.
                                    if (enemyName == d.OtherPawn().Name.ToStringFull)
                                    {
                                        canDo = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (___pawn.health != null && ___pawn.health.hediffSet != null && ___pawn.health.hediffSet.hediffs != null)
                    {
                        if (___pawn.health.hediffSet.hediffs.Any(x => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.defName))
                        {
                            HediffWithComps hediffWithComps = ___pawn.health.hediffSet.GetFirstHediffOfDef(KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal) as HediffWithComps;
                            if (hediffWithComps != null && hediffWithComps.comps != null)
                            {
                                if (___pawn.needs != null && ___pawn.needs.mood != null && ___pawn.needs.mood.thoughts != null && ___pawn.needs.mood.thoughts.memories != null)
                                {
                                    if (___pawn.needs.mood.thoughts.memories.Memories != null)
                                    {
                                        if (___pawn.needs.mood.thoughts.memories.Memories.Any(x => x != null && x.def != null && x.def.defName == newThought.def.defName))
                                        {
                                            // The count is taken before the new memory is added.
                                            // With stackLimit 3, three existing memories give
                                            // Repetition; four fall through to Unrelated.
                                            if (__instance.NumMemoriesOfDef(newThought.def) <= newThought.def.stackLimit)
                                            {
                                                __state = MemoryType.Repetition;
                                                // The classification is reported even when canDo
                                                // blocks the memory.
                                                return canDo;
                                            }
                                        }
                                        else
                                        {
                                            __state = MemoryType.New;
                                            return canDo;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached when the pawn lacks the hediff or any of the checks above fails.
                __state = MemoryType.Unrelated;
                return canDo;
            }
            catch (Exception e)
            {
                Log.Warning(" threw exception in Patch_MemoryThoughtHandler.TryGainMemory_Prefix " + e.ToString());
                __state = MemoryType.Unrelated;
            }
            // Reached only after an exception, letting the original method run.
            return true;
        }

        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(MemoryThoughtHandler), "TryGainMemory", new Type[] { typeof(Thought_Memory), typeof(Pawn) })]
        private static void TryGainMemory_Postfix(ref Thought_Memory newThought, ref Pawn ___pawn, MemoryType __state)
        {
            // Unrelated thoughts never advance the crack.
            if (__state == MemoryType.Unrelated) return;
            if (newThought == null || newThought.def == null || newThought.def.stages == null || ___pawn == null) return;
            if (newThought.pawn == null)
            {
                // The owner is filled in so that MoodOffset can be evaluated for this pawn.
                newThought.pawn = ___pawn;
            }
            // Only thoughts at -8 or lower count. For example, -10 progresses the crack and -5
            // does not.
            if (newThought.MoodOffset() <= -8f)
            {
                // Looked up again because the prefix kept only the classification.
                HediffWithComps hediffWithComps = ___pawn.health.hediffSet.GetFirstHediffOfDef(KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal) as HediffWithComps;

                if (hediffWithComps != null)
                {
                    bool firstBonus = false;

                    int pawnIDNumber = ___pawn.thingIDNumber;

                    // A catalogue entry that is ready for recapture but not yet recaptured grants
                    // the bonus.
                    if (LoserCatalog.loserDictionary.Any(x => x.Key == pawnIDNumber && x.Value.readyRecapture && !x.Value.doneRecapture))
                    {
                        firstBonus = true;
                    }
                    else
                    {
                        // Otherwise the bonus needs an ongoing KUKKOLO_DuressRequest quest whose
                        // accepter is this pawn and belongs to a non-player faction hostile to the
                        // player.
                        foreach (Quest quest in Find.QuestManager.QuestsListForReading.Where(x => x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && x.State == QuestState.Ongoing))
                        {
                            if (quest != null && quest.AccepterPawn != null)
                            {
                                if (quest.AccepterPawn.Faction != null && quest.AccepterPawn.Faction.def != null && !quest.AccepterPawn.Faction.IsPlayer && quest.AccepterPawn.Faction.HostileTo(Faction.OfPlayer))
                                {
                                    if (quest.AccepterPawn.thingIDNumber == pawnIDNumber)
                                    {
                                        firstBonus = true;
                                    }
                                }
                            }
                        }
                    }

                    // The fourth argument marks a repeated memory. The fifth is true for thoughts
                    // that last ten days or more.
                    if (__state == MemoryType.Repetition)
                    {
                        Tool.ProgressionOfCrack(newThought, ___pawn, ref hediffWithComps, true, newThought.def.durationDays >= 10, firstBonus);
                    }
                    else if (__state == MemoryType.New)
                    {
                        Tool.ProgressionOfCrack(newThought, ___pawn, ref hediffWithComps, false, newThought.def.durationDays >= 10, firstBonus);
                    }
                }
            }
        }

        /// <summary>
        /// Only compared for equality, so the bit-like values carry no combined meaning.
        /// </summary>
        enum MemoryType
        {
            Unrelated = 1,
            Repetition = 2,
            New = 4
        }
    }
}
