/*
 * After a brainwipe ritual applies its outcome, this postfix resets a tracked pawn's loyalty state
 * once: it flags the LoserCatalog entry as defeated, zeroes each matching
 * KUKKOLO_Crack_Of_Unwaveringly_Loyal hediff, and clears the entry's stored severity and symptoms.
 * Lowest Harmony priority makes it run after other postfixes.
 */
using System.Linq;
using HarmonyLib;
using Verse;
using Verse.AI.Group;

namespace solleTec
{
    [HarmonyPatch(typeof(PsychicRitualToil_Brainwipe))]
    class Patch_PsychicRitualToil_Brainwipe
    {
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(PsychicRitualToil_Brainwipe), "ApplyOutcome")]
        private static void ApplyOutcome_Postfix(Pawn target)
        {
            // Pawns with no catalog entry under their thingIDNumber are left untouched.
            if (target != null && LoserCatalog.loserDictionary.ContainsKey(target.thingIDNumber))
            {
                // The defeat flag makes the reset one-shot, so a later brainwipe of the same pawn
                // changes nothing.
                if (!LoserCatalog.loserDictionary[target.thingIDNumber].defeat)
                {
                    LoserCatalog.loserDictionary[target.thingIDNumber].defeat = true;
                    if (target.health != null && target.health.hediffSet != null)
                    {
                        for (int i = target.health.hediffSet.hediffs.Count() - 1; i >= 0; i--)
                        {
                            if (target.health.hediffSet.hediffs[i] != null && target.health.hediffSet.hediffs[i].def == KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal)
                            {
                                // This code only zeroes the severity and does not remove the
                                // hediff.
                                target.health.hediffSet.hediffs[i].Severity = 0f;
                            }
                        }
                    }
                    LoserCatalog.loserDictionary[target.thingIDNumber].severity = 0f;
                    LoserCatalog.loserDictionary[target.thingIDNumber].symptoms.Clear();
                }
            }
        }
    }
}
