/*
 * Surgery that adds an external organ-support hediff to a pawn already on life support, always
 * aimed at the body's core part. The recipe's extension picks the hediff def, and if that def
 * cannot be resolved the bill is neither offered nor applied.
 */
using System.Collections.Generic;
using MIFB.Utilities;
using RimWorld;
using Verse;

namespace MIFB.Recipes
{
    public sealed class Recipe_InstallExternalOrganSupport : Recipe_Surgery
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

            // Offered only while life support is present and this support is absent, so repeating
            // the bill cannot stack it.
            return LifeSupportBridgeUtility.IsOnLifeSupport(pawn) && !pawn.health.hediffSet.HasHediff(supportDef);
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

            // With no surgeon the failure roll is skipped and installation goes ahead.
            if (billDoer != null && CheckSurgeryFail(pawn, billDoer, ingredients, part, bill))
            {
                // A failed install adds 0.12 trauma severity, stacked onto any existing trauma and
                // clamped to 1.
                LifeSupportBridgeUtility.AddSupportDislodgementTrauma(pawn, 0.12f);
                return;
            }

            LifeSupportBridgeUtility.InstallSupport(pawn, supportDef);
        }
    }
}
