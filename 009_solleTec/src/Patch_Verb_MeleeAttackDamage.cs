/*
 * Alters melee damage during prisoner education. When a pawn doing the PrisonerEducation job hits
 * a prisoner in education mode, the prefix sets every extra melee damage chance on the tool to
 * zero and saves the old chances in __state. The postfix then caps each hit at a small random
 * amount with no armour penetration and redirects it to an outer body part that can take it,
 * avoiding eyes. It then restores the saved chances by index. In the reverse case, an
 * education-mode prisoner striking a pawn on that job deals half damage.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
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
    [HarmonyPatch(typeof(Verb_MeleeAttackDamage))]
    internal class Patch_Verb_MeleeAttackDamage
    {
        [HarmonyPrefix]
        [HarmonyPriority(int.MaxValue)]
        [HarmonyPatch(typeof(Verb_MeleeAttackDamage), "DamageInfosToApply")]
        private static void DamageInfosToApply_Prefix(LocalTargetInfo target, ref Verb_MeleeAttackDamage __instance, out List<float> __state)
        {
            // Returns nothing, so the original always runs. Only tool data is changed, and only
            // temporarily.
            try
            {
                // A null state tells the postfix there is nothing to restore.
                __state = null;
                if (target == null || __instance == null) return;
                if (target.Pawn != null && target.Pawn.IsPrisoner && target.Pawn.guest != null && target.Pawn.guest.interactionMode != null && target.Pawn.guest.interactionMode.defName == KUKKOLO_DefOf.KUKKOLO_EducationMode.defName && __instance.CasterPawn != null && __instance.CasterPawn.CurJob != null && __instance.CasterPawn.CurJob.def != null && __instance.CasterPawn.CurJob.def.defName == KUKKOLO_DefOf.KUKKOLO_PrisonerEducation.defName && __instance.tool != null && __instance.tool.extraMeleeDamages != null)
                {
                    __state = new List<float>();
                    for (int i = 0; i < __instance.tool.extraMeleeDamages.Count; i++)
                    {
                        if (__instance.tool.extraMeleeDamages[i] != null)
                        {
                            __state.Add(__instance.tool.extraMeleeDamages[i].chance);
                            // Zeroed so the original produces no extra damage entries. The postfix
                            // puts the saved values back.
                            __instance.tool.extraMeleeDamages[i].chance = 0f;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(" threw exception in Patch_Verb_MeleeAttackDamage.DamageInfosToApply_Prefix " + e.ToString());
                __state = null;
            }
        }

        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(Verb_MeleeAttackDamage), "DamageInfosToApply")]
        private static void DamageInfosToApply_Postfix(LocalTargetInfo target, ref Verb_MeleeAttackDamage __instance, ref IEnumerable<DamageInfo> __result, List<float> __state)
        {
            if (target == null || __instance == null || __result == null) return;
            // Same condition as the prefix except for the tool checks, so the cap applies even
            // when nothing was zeroed.
            if (target.Pawn != null && target.Pawn.IsPrisoner && target.Pawn.guest != null && target.Pawn.guest.interactionMode != null && target.Pawn.guest.interactionMode.defName == KUKKOLO_DefOf.KUKKOLO_EducationMode.defName && __instance.CasterPawn != null && __instance.CasterPawn.CurJob != null && __instance.CasterPawn.CurJob.def != null && __instance.CasterPawn.CurJob.def.defName == KUKKOLO_DefOf.KUKKOLO_PrisonerEducation.defName)
            {
                float maxDamageBonusPercent = 0f;

                if (__instance.CasterPawn.skills != null)
                {
                    SkillRecord skillRecord = __instance.CasterPawn.skills.GetSkill(SkillDefOf.Melee);

                    if (skillRecord != null && skillRecord.Level < 10)
                    {
                        // The bonus applies only below melee level 10. At level 4 it is a random
                        // value times 3 times 6 over 10, giving up to 1.8.
                        maxDamageBonusPercent = UnityEngine.Random.value * 3 * (10 - skillRecord.Level) / 10;
                    }
                }

                // With a 1.8 bonus, the cap falls between 4 and 6.8. At level 10 or above it falls
                // between 4 and 5.
                float maxDamage = UnityEngine.Random.Range(4f, 5f + maxDamageBonusPercent);

                // Smaller hits keep their amount. Every hit is rebuilt with armour penetration 0
                // and no intended target.
                __result = __result.Select(di => new DamageInfo(di.Def, Math.Min(di.Amount, maxDamage), 0, di.Angle, di.Instigator, di.HitPart, di.Weapon, di.Category, null, true, true));

                List<DamageInfo> newResults = new List<DamageInfo>();

                BodyPartRecord newHitPart = null;

                if (target.Pawn.health != null && target.Pawn.health.hediffSet != null)
                {
                    int medicalValue = 0;

                    if (__instance.CasterPawn.skills != null)
                    {
                        SkillRecord skill = __instance.CasterPawn.skills.GetSkill(SkillDefOf.Medicine);
                        if (skill != null)
                        {
                            medicalValue = skill.Level;
                        }
                    }
                    foreach (DamageInfo damageInfo in __result)
                    {
                        if (damageInfo.Def != null && damageInfo.Def.harmsHealth)
                        {
                            // The number of tries grows with the caster's Medicine skill. Medicine
                            // 10 gives 10 tries and a missing skill gives 5. If no draw qualifies,
                            // the last drawn part is used.
                            for (int i = 0; i < medicalValue / 2 + 5; i++)
                            {
                                newHitPart = target.Pawn.health.hediffSet.GetRandomNotMissingPart(damageInfo.Def, damageInfo.Height, BodyPartDepth.Outside, null);
                                if (newHitPart != null)
                                {
                                    float totalInjury = 0f;
                                    // Sums the severity of existing injuries on the drawn part.
                                    foreach (Hediff hediff in target.Pawn.health.hediffSet.hediffs.Where(x => x is Hediff_Injury && x.Part == newHitPart))
                                    {
                                        totalInjury += hediff.Severity;
                                    }

                                    // The part must not be an eye and must keep at least 6 health.
                                    // For example, max 10 with 5 of injuries leaves 5, so the draw
                                    // is rejected.
                                    if (newHitPart.def != null && newHitPart.def.defName != BodyPartDefOf.Eye.defName && newHitPart.def.GetMaxHealth(target.Pawn) - totalInjury >= 6)
                                    {
                                        break;
                                    }
                                }
                            }

                            damageInfo.SetHitPart(newHitPart);
                        }
                        newResults.Add(damageInfo);
                    }
                    // Replaces the lazy sequence with the collected list of rerouted hits.
                    __result = newResults;
                }

                // Restored by position, stopping at the shorter of the two lists.
                if (__state != null && __instance.tool != null && __instance.tool.extraMeleeDamages != null)
                {
                    for (int i = 0; i < __instance.tool.extraMeleeDamages.Count && i < __state.Count; i++)
                    {
                        if (__instance.tool.extraMeleeDamages[i] != null)
                        {
                            __instance.tool.extraMeleeDamages[i].chance = __state[i];
                        }
                    }
                }
            }
            else if (__instance.CasterPawn != null && __instance.CasterPawn.IsPrisoner && __instance.CasterPawn.guest != null && __instance.CasterPawn.guest.interactionMode != null && __instance.CasterPawn.guest.interactionMode.defName == KUKKOLO_DefOf.KUKKOLO_EducationMode.defName && target.Pawn != null && target.Pawn.CurJob != null && target.Pawn.CurJob.def != null && target.Pawn.CurJob.def.defName == KUKKOLO_DefOf.KUKKOLO_PrisonerEducation.defName)
            {
                // For example, a hit of 10 becomes 5, also with armour penetration 0.
                __result = __result.Select(di => new DamageInfo(di.Def, di.Amount / 2f, 0, di.Angle, di.Instigator, di.HitPart, di.Weapon, di.Category, null, true, true));
            }
        }
    }
}
