/*
 * Offers wardens a job on prisoners whose interaction mode is the education mode and who are
 * scheduled for interaction. HasJobOnThing filters by mode and schedule before deferring to the
 * base warden check. JobOnThing then builds the education job, with the prisoner as target A, a
 * herbal medicine stack as target B, a melee verb and a capped number of melee attacks. The attack
 * cap is drawn at random, lowered to what the prisoner's remaining health margin allows, and
 * raised for bloodlust wardens.
 */
using RimWorld;
using System;
using System.Linq;
using Verse;
using Verse.AI;

namespace solleTec
{
    internal class KUKKOLO_WorkGiver_Warden_Education: RimWorld.WorkGiver_Warden
    {
        public override bool Prioritized
        {
            get
            {
                return true;
            }
        }
        public override bool HasJobOnThing(Pawn pawn, Thing targetA, bool forced = false)
        {
            if (!base.ShouldTakeCareOfPrisoner(pawn, targetA, false))
            {
                return false;
            }
            Pawn prisoner = (Pawn)targetA;
            PrisonerInteractionModeDef prisonerInteractionModeDef = null;
            if (prisoner.guest != null)
            {
                prisonerInteractionModeDef = prisoner.guest.interactionMode;
            }
            if (prisonerInteractionModeDef == null)
            {
                return false;
            }            
            // Modes are compared by defName, so any def instance sharing the education def name
            // also passes this check.
            if (prisonerInteractionModeDef.defName != KUKKOLO_DefOf.KUKKOLO_EducationMode.defName)
            {
                return false;
            }
            // A prisoner who is not yet due for interaction is refused, with a reason string shown
            // to the player.
            if (prisonerInteractionModeDef == KUKKOLO_DefOf.KUKKOLO_EducationMode && !prisoner.guest.ScheduledForInteraction)
            {
                JobFailReason.Is("KUKKOLO_WorkGiver_PrisonerInteractedTooRecently".Translate(), null);
                return false;
            }
            return base.HasJobOnThing(pawn, targetA, forced);
        }
        public override Job JobOnThing(Pawn pawn, Thing targetA, bool forced = false)
        {
            if (!base.ShouldTakeCareOfPrisoner(pawn, targetA, false))
            {
                return null;
            }
            if (!(targetA is Pawn))
            {
                JobFailReason.Is("KUKKOLO_TargetisNotPawn".Translate(), null);
                return null;
            }
            Pawn prisoner = (Pawn)targetA;
            // This repeats the schedule check and also requires that the warden can manipulate and
            // can reserve the prisoner.
            if ((prisoner.guest.interactionMode == KUKKOLO_DefOf.KUKKOLO_EducationMode && !prisoner.guest.ScheduledForInteraction) || (!pawn.health.capacities.CapableOf(PawnCapacityDefOf.Manipulation) || !pawn.CanReserve(targetA, 1, -1, null, false)))
            {
                return null;
            }
            // Wardens barred from violence or lacking melee verbs cannot do this job.
            if (pawn.WorkTagIsDisabled(WorkTags.Violent) || pawn.meleeVerbs == null)
            {
                JobFailReason.Is("IncapableOfViolenceLower".Translate(), null);
                return null;
            }
            Thing thing = null;
            // The warden's own inventory is searched first, and the first reservable herbal
            // medicine found there wins.
            if(pawn.inventory != null && pawn.inventory.innerContainer != null && pawn.inventory.innerContainer.InnerListForReading != null)
            {
                var low = from x in pawn.inventory.innerContainer.InnerListForReading
                          where x != null && x.def != null && x.def.defName == "MedicineHerbal" && pawn.CanReserve(x,1,1)
                          select x;
                if (!low.EnumerableNullOrEmpty<Thing>())
                {
                    thing = low.FirstOrDefault<Thing>();
                }
            }
            // Otherwise the reservable herbal medicine on the map nearest the warden by
            // straight-line distance is chosen. If none exists, target B stays null and the job is
            // still made.
            if(thing == null)
            {
                var low = from x in pawn.Map.listerThings.ThingsOfDef(ThingDef.Named("MedicineHerbal"))
                       where pawn.CanReserve(x, 1, 1)
                       select x;
                if (!low.EnumerableNullOrEmpty<Thing>())
                {
                    thing = low.MinBy((Thing x) => (pawn.Position - x.Position).LengthHorizontal);
                }
            }
            Job job = JobMaker.MakeJob(KUKKOLO_DefOf.KUKKOLO_PrisonerEducation, targetA, thing);
            // The verb is set only when a melee verb fits the prisoner; otherwise the job keeps
            // its default.
            Verb verb = pawn.meleeVerbs.TryGetMeleeVerb(targetA);
            if (verb != null)
            {
                job.verbToUse = verb;
            }
            // Unity's integer Random.Range excludes its upper bound, so the starting cap is 5 to 9
            // attacks.
            job.maxNumMeleeAttacks = UnityEngine.Random.Range(5, 10);
            if (prisoner.health != null && prisoner.health.hediffSet != null && prisoner.health.hediffSet.hediffs != null)
            {
                var lethalThreshold = prisoner.health.LethalDamageThreshold;
                var injurySeverity = 0f;
                for (int i = 0; i < prisoner.health.hediffSet.hediffs.Count; i++)
                {
                    if (prisoner.health.hediffSet.hediffs[i] is Hediff_Injury)
                    {
                        injurySeverity += prisoner.health.hediffSet.hediffs[i].Severity;
                    }
                }
                // The cast applies to the difference before integer division. For example, a
                // threshold of 150 with 40 injury severity gives 110/5 - 5 = 17 allowed hits,
                // while a margin of 20 gives 4 - 5 = -1 and the job is refused.
                var canhit = (int)(lethalThreshold - injurySeverity) / 5 - 5;
                if (canhit < 1)
                {
                    JobFailReason.Is("KUKKOLO_PrisonerIsDying".Translate(), null);
                    return null;
                }
                // The random cap can only be lowered here, never raised, so a draw of 7 with 17
                // allowed hits stays 7.
                job.maxNumMeleeAttacks = Math.Min(canhit, job.maxNumMeleeAttacks);
            }
            if(pawn.story != null && pawn.story.traits != null && pawn.story.traits.allTraits != null)
            {
                if (pawn.story.traits.allTraits.Any(x => x != null && x.def != null && x.def.defName == TraitDefOf.Bloodlust.defName))
                {
                    // Bloodlust adds 1 or 2 attacks after the health cap is applied, so the total
                    // can exceed canhit.
                    job.maxNumMeleeAttacks += UnityEngine.Random.Range(1, 3);
                }
            }
            // The job may keep attacking a prisoner after they are downed, and it is marked as
            // player-forced.
            job.killIncappedTarget = true;
            job.playerForced = true;
            return job;
        }
    }
}
