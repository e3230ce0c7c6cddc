/*
 * Replaces the brainwash effect of another mod's television job for pawns that carry the
 * Crack_Of_Unwaveringly_Loyal hediff and have an entry in LoserCatalog. For these pawns, the
 * hediff severity is rewritten and copied into the catalog entry, a catatonic breakdown is added,
 * a message is shown, and the original effect is skipped. All other pawns get the original effect.
 */
using System;
using System.Linq;
using RimWorld;
using HarmonyLib;
using Verse;
using UnityEngine;

namespace solleTec
{
    [StaticConstructorOnStartup]
    public static class Brainwash
    {
        /// <summary>
        /// Game tick of the last applied effect. It is shared by all pawns, so at most one pawn is
        /// affected per tick.
        /// </summary>
        internal static int brainwashedTick = 0;
        private static readonly Type patchType;

        static Brainwash()
        {
            patchType = typeof(Brainwash);
            if (LoadedModManager.RunningModsListForReading.Any(x => x.PackageId.StartsWith("CP.Uncle.Boris.Brainwash.Chair".ToLower())))
            {
                Harmony h = new Harmony("solleTec.Brainwash.HarmonyPatch");

                h.Patch(AccessTools.Method(AccessTools.TypeByName("JobDriver_WatchBrainwashTelevision"), "BrainwashEffect"),
                    prefix: new HarmonyMethod(patchType, nameof(BrainwashEffect_Prefix)));

            }
        }

        /// <summary>
        /// Returning false skips the original BrainwashEffect.
        /// </summary>
        [HarmonyPriority(int.MaxValue)]
        private static bool BrainwashEffect_Prefix(Pawn ___pawn)
        {
            if(___pawn != null && ___pawn.health != null && ___pawn.health.hediffSet != null && ___pawn.health.hediffSet.hediffs != null)
            {
                // The hediff is matched by defName, and the pawn must be a key in the catalog by
                // its thingIDNumber.
                if(___pawn.health.hediffSet.hediffs.Any(x => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.defName) && LoserCatalog.loserDictionary.ContainsKey(___pawn.thingIDNumber))
                {
                    // A second call in the same tick still returns false, so the original is
                    // skipped and nothing else happens.
                    if(brainwashedTick != Find.TickManager.TicksGame)
                    {
                        brainwashedTick = Find.TickManager.TicksGame;
                        if (___pawn.health.hediffSet.GetFirstHediffOfDef(KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal) is HediffWithComps h && h.comps != null)
                        {
                            // The value from the first comp of this type scales the random
                            // severity gain below.
                            float mentalTtoughness = h.comps.Where(x => x is KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal).Cast<KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal>().FirstOrDefault().mentalTtoughness;

                            // Worked example: severity 0.6 becomes (1 - 0.6) * 0.25 = 0.1; with
                            // toughness 1, the gain adds 0.02 to 0.05, giving between 0.12 and
                            // 0.15.
                            h.Severity = Mathf.Clamp(1f - h.Severity, 0f, 1f) * 0.25f; //重症度を反転する
                            LoserCatalog.loserDictionary[___pawn.thingIDNumber].severity = h.Severity;
                            h.Severity += UnityEngine.Random.Range(0.02f, 0.05f) * mentalTtoughness;
                            LoserCatalog.loserDictionary[___pawn.thingIDNumber].severity = h.Severity;
                        }
                        // The breakdown is added even when the hediff is not a HediffWithComps and
                        // its severity stays unchanged.
                        ___pawn.health.AddHediff(HediffDefOf.CatatonicBreakdown);

                        Messages.Message("Brainwash_PawnHavingBreakdown".Translate(___pawn.Named("PAWN")), ___pawn, MessageTypeDefOf.CautionInput);
                    }
                    return false;
                }
            }
            return true;
        }
    }
}
