/*
 * For pawns marked as defeated in LoserCatalog, makes counselling always fail and turns a failed
 * counsel into retaliation against the counsellor. The Apply postfix either starts a social fight
 * or starts a targeted insulting spree. Before starting the spree it stores the counsellor in the
 * static field target of Patch_MentalState_TargetedInsultingSpree. The spree's PreStart postfix,
 * which runs inside that TryStartMentalState call, reads the field to aim the spree at the
 * counsellor and then clears it. The field must therefore be set immediately before the mental
 * state is started.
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
    [HarmonyPatch(typeof(CompAbilityEffect_Counsel))]
    internal class Patch_CompAbilityEffect_Counsel
    {
        /// <summary>
        /// Runs last among postfixes and forces the success chance to zero for a defeated pawn.
        /// Pawns absent from the catalog, or present with defeat false, keep the chance the game
        /// computed.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(CompAbilityEffect_Counsel), "ChanceForPawn")]
        private static void ChanceForPawn_Postfix(ref float __result, Pawn pawn)
        {
            if (pawn == null) return;
            if (LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber) && LoserCatalog.loserDictionary[pawn.thingIDNumber].defeat)
            {
                __result = 0;
            }
        }

        /// <summary>
        /// Reacts only when the target is a defeated pawn and already holds a
        /// failedThoughtRecipient memory whose otherPawn is this counsellor. That memory is taken
        /// as proof that the counsel failed.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(CompAbilityEffect_Counsel), "Apply")]
        private static void Apply_Postfix(ref LocalTargetInfo target, CompAbilityEffect_Counsel __instance)
        {
            if (target == null || target.Pawn == null) return;
            if (LoserCatalog.loserDictionary.ContainsKey(target.Pawn.thingIDNumber) && LoserCatalog.loserDictionary[target.Pawn.thingIDNumber].defeat)
            {
                // Any matching memory satisfies this check, including one left by an earlier
                // failed counsel from the same counsellor.
                if (target.Pawn.interactions != null && target.Pawn.needs != null && target.Pawn.needs.mood != null && target.Pawn.needs.mood.thoughts != null && target.Pawn.needs.mood.thoughts.memories != null && target.Pawn.needs.mood.thoughts.memories.Memories != null && __instance != null && __instance.parent != null && __instance.parent.pawn != null && __instance.Props != null && __instance.Props.failedThoughtRecipient != null && target.Pawn.needs.mood.thoughts.memories.Memories.Any(x => x != null && x.def != null && x.def.defName == __instance.Props.failedThoughtRecipient.defName && x.otherPawn != null && x.otherPawn.thingIDNumber == __instance.parent.pawn.thingIDNumber))
                {
                    // A pawn without skills or without a Melee record counts as level 0.
                    int counselorMelee = 0;
                    int targetMelee = 0;

                    if(target.Pawn.skills != null && target.Pawn.skills.GetSkill(SkillDefOf.Melee) != null)
                    {
                        targetMelee = target.Pawn.skills.GetSkill(SkillDefOf.Melee).levelInt;
                    }

                    if (__instance.parent.pawn.skills != null && __instance.parent.pawn.skills.GetSkill(SkillDefOf.Melee) != null)
                    {
                        counselorMelee = __instance.parent.pawn.skills.GetSkill(SkillDefOf.Melee).levelInt;
                    }

                    // The target must be strictly stronger to pick a fight. For example, target 8
                    // against counsellor 8 falls through to the insulting spree.
                    if (target.Pawn.interactions.SocialFightPossible(__instance.parent.pawn) && targetMelee > counselorMelee)
                    {
                        if (target.Pawn.mindState != null && target.Pawn.mindState.mentalStateHandler != null)
                        {
                            target.Pawn.interactions.StartSocialFight(__instance.parent.pawn, "MessageSocialFight");
                        }
                    }
                    else if (target.Pawn.mindState != null && target.Pawn.mindState.mentalStateHandler != null)
                    {
                        // Set right before starting the state because PreStart reads it during
                        // TryStartMentalState.
                        Patch_MentalState_TargetedInsultingSpree.target = __instance.parent.pawn;
                        target.Pawn.mindState.mentalStateHandler.TryStartMentalState(KUKKOLO_DefOf.TargetedInsultingSpree, null, false, false, null, false, false, false);
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(MentalState_TargetedInsultingSpree))]
    internal class Patch_MentalState_TargetedInsultingSpree
    {
        /// <summary>
        /// One-call hand-off slot written by the counsel postfix and cleared by every PreStart
        /// postfix.
        /// </summary>
        internal static Pawn target;

        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(MentalState_TargetedInsultingSpree), "PreStart")]
        private static void PreStart_Postfix(ref MentalState_TargetedInsultingSpree __instance)
        {
            if (__instance.pawn != null)
            {
                if (LoserCatalog.loserDictionary.ContainsKey(__instance.pawn.thingIDNumber) && LoserCatalog.loserDictionary[__instance.pawn.thingIDNumber].defeat)
                {
                    if (target != null)
                    {
                        // The counsellor is looked up again by ID among living, non-slave
                        // colonists on maps, in caravans or in transport pods. If it is not found
                        // there, if it is the spree pawn itself, or if it is on another map, the
                        // spree keeps the target it chose itself.
                        Pawn gotPawn = PawnsFinder.AllMapsCaravansAndTravelingTransportPods_Alive_Colonists_NoSlaves.Where(x => x.thingIDNumber == target.thingIDNumber).FirstOrDefault();

                        if (gotPawn != null && gotPawn.thingIDNumber != __instance.pawn.thingIDNumber)
                        {
                            if (gotPawn.Map == __instance.pawn.Map)
                            {
                                __instance.target = gotPawn;
                            }
                        }
                    }
                }
            }
            // Cleared even for unrelated or non-defeated sprees, so a value can never carry over
            // into a later spree.
            target = null;
        }
    }
}
