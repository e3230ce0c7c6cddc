/*
 * Postfix on Gene.Active that turns off selected genes for defeated pawns and never turns on a
 * gene that was inactive. A currently active gene is disabled if it gives positive Social
 * aptitude, forces the Kind trait, or forces Nerves at a positive degree. It is also disabled if
 * it suppresses one of the pawn's symptom traits at the same degree, or forces a trait that
 * conflicts with a symptom trait.
 */
using HarmonyLib;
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
    [HarmonyPatch(typeof(Gene))]
    internal class Patch_Gene
    {
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(Gene), "Active", MethodType.Getter)]
        private static void Active_Postfix(ref bool __result, ref Pawn ___pawn, ref GeneDef ___def)
        {
            // Already inactive genes are left untouched.
            if (!__result) return;
            if (___pawn == null || ___def == null) return;
            if (LoserCatalog.loserDictionary.ContainsKey(___pawn.thingIDNumber) && LoserCatalog.loserDictionary[___pawn.thingIDNumber].defeat)
            {
                if (___def.AptitudeFor(SkillDefOf.Social) > 0)
                {
                    __result = false;
                }
                else if (___def.forcedTraits != null || ___def.suppressedTraits != null)
                {
                    if (___def.forcedTraits != null && ___def.forcedTraits.Any(x => x != null && x.def != null && x.def.defName == "Kind"))
                    {
                        __result = false;
                    }
                    else if (___def.forcedTraits != null && ___def.forcedTraits.Any(x => x != null && x.def != null && x.def.defName == "Nerves" && x.degree > 0))
                    {
                        __result = false;
                    }
                    else
                    {
                        // Reached only for genes that force or suppress traits but matched neither
                        // Kind nor positive Nerves. The first symptom that matches ends the loop.
                        foreach (TraitDefAndDegree trait in LoserCatalog.loserDictionary[___pawn.thingIDNumber].symptoms)
                        {
                            if (___def.suppressedTraits != null)
                            {
                                // Both def and degree must match. Suppressing degree 1 does not
                                // count against a symptom of degree -1.
                                if (___def.suppressedTraits.Any(x => x != null && x.def == trait.traitDef && x.degree == trait.degree))
                                {
                                    __result = false;
                                    break;
                                }
                            }
                            // Conflicts are compared by defName against the forced trait's
                            // conflictingTraits list.
                            if (___def.forcedTraits != null && ___def.forcedTraits.Any(x => x.def.conflictingTraits.Any(y => y.defName == trait.traitDef.defName)))
                            {
                                __result = false;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
