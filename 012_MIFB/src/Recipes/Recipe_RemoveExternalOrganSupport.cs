/*
 * Surgery that takes an installed external organ-support hediff off a pawn on life support, aimed
 * at the body's core part. The hediff def comes from the recipe's extension, and the bill is
 * offered only when the pawn has it. Success removes it with no side effects, and failure removes
 * it too but adds trauma.
 */
using System.Collections.Generic;
using MIFB.Utilities;
using RimWorld;
using Verse;

namespace MIFB.Recipes
{
    public sealed class Recipe_RemoveExternalOrganSupport : Recipe_Surgery
    {
        public override bool AvailableOnNow(Thing thing, BodyPartRecord part = null)
        {
            if (!base.AvailableOnNow(thing, part))
            {
                return false;
            }

            if (!(thing is Pawn pawn) || pawn.Dead || pawn.IsShambler)
            {
                return false;
            }

            HediffDef supportDef = LifeSupportBridgeUtility.GetSupportDefForRecipe(recipe);
            if (supportDef == null)
            {
                return false;
            }

            return LifeSupportBridgeUtility.IsOnLifeSupport(pawn) && pawn.health.hediffSet.HasHediff(supportDef);
        }

        public override IEnumerable<BodyPartRecord> GetPartsToApplyOn(Pawn pawn, RecipeDef recipe)
        {
            BodyPartRecord core = pawn.RaceProps?.body?.corePart;
            if (core != null)
            {
                yield return core;
            }
        }

        public override void ApplyOnPawn(Pawn pawn, BodyPartRecord part, Pawn billDoer, List<Thing> ingredients, Bill bill)
        {
            HediffDef supportDef = LifeSupportBridgeUtility.GetSupportDefForRecipe(recipe);
            if (supportDef == null)
            {
                return;
            }

            // With no surgeon the failure roll is skipped and the support is removed cleanly.
            if (billDoer != null && CheckSurgeryFail(pawn, billDoer, ingredients, part, bill))
            {
                // On failure the 0.2 trauma is added first and the support is still removed, so
                // the pawn loses the substitution either way.
                LifeSupportBridgeUtility.HandleSupportDislodgement(pawn, supportDef, 0.2f);
                return;
            }

            LifeSupportBridgeUtility.RemoveSupportWithoutTrauma(pawn, supportDef);
        }
    }
}
