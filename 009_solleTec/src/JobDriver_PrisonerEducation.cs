/*
 * A RimWorld job driver in which a warden optionally carries an herbal relaxant to a prisoner and
 * applies it, then follows the prisoner and makes melee attacks until a hit threshold is reached,
 * finally adjusting a loyalty-crack hediff, warden joy and a social interaction. Reservation
 * decides whether the medicine branch is used, Notify_Starting decides whether the medicine comes
 * from inventory, and MakeNewToils branches on those two flags when it builds the toil chain. The
 * warden's hostility response is switched to Ignore before the attack and restored by a finish
 * action. Damage taken during the job, recorded through Notify_DamageTaken, changes which
 * interaction ends the job.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Verse;
using Verse.AI;
using static UnityEngine.Random;

namespace solleTec
{
    public class JobDriver_PrisonerEducation : JobDriver
    {
        /// <summary>
        /// Filled lazily by the Prisoner property from target A; it stays null, and is looked up
        /// again on each access, while the target is not a Pawn.
        /// </summary>
        private Pawn prisonerCache;

        /// <summary>
        /// Cleared by Notify_DamageTaken and never set back, so one hit on the warden at any point
        /// in the job counts as damage.
        /// </summary>
        private bool noDamage = true;

        /// <summary>
        /// Set only when reservation decides the prisoner needs the relaxant and the medicine in
        /// target B could be reserved.
        /// </summary>
        private bool usingMedicineHerbal;

        private bool usingFromInventory;

        /// <summary>
        /// Caches the prisoner's daily interaction count after this job bumps it, so the value can
        /// be written back when the job succeeds.
        /// </summary>
        private int interactionsToday;

        private const TargetIndex prisonerTargetIndex = TargetIndex.A;

        private const TargetIndex herbTargetIndex = TargetIndex.B;

        /// <summary>
        /// 120 ticks of work; the wait toil passes the same number as a literal.
        /// </summary>
        private const int WorkTimeTicks = 120;

        private int numMeleeAttacksMade;

        /// <summary>
        /// Holds the warden's own setting once captured; the Flee default is never restored because
        /// the finish action checks the captured flag first.
        /// </summary>
        private HostilityResponseMode hostilityResponseBackUp = HostilityResponseMode.Flee;

        private bool hostilityResponseCaptured;

        private Pawn Prisoner
        {
            get
            {
                if (prisonerCache == null && job != null && job.targetA != null && job.targetA.Thing != null)
                {
                    prisonerCache = job.targetA.Thing as Pawn;
                }
                return prisonerCache;
            }
        }
        /// <summary>
        /// Only the two medicine flags are saved, because MakeNewToils chooses its toils from them
        /// and a reloaded job has to rebuild the same chain.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref usingMedicineHerbal, "usingMedicineHerbal", false, false);
            Scribe_Values.Look(ref usingFromInventory, "usingFromInventory", false, false);
        }

        public override string GetReport()
        {
            return base.GetReport();
        }
        /// <summary>
        /// The job can start whenever the prisoner is reserved; failing to reserve the medicine
        /// only leaves usingMedicineHerbal false, so the driver takes the walk-straight-to-prisoner
        /// branch.
        /// </summary>
        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {

            if (Prisoner != null && pawn.Reserve(Prisoner, job, 1, -1, null, errorOnFailed))
            {
                // A prisoner that cannot do violent work never gets the relaxant.
                if (!Prisoner.WorkTagIsDisabled(WorkTags.Violent))
                {
                    // A negative incoming damage factor is treated as 1, so the threshold below is
                    // twice the warden's factor; for example, a factor of 0.5 means the prisoner
                    // needs more than 1.0 melee DPS.
                    float damageFactor = pawn.GetStatValue(StatDefOf.IncomingDamageFactor);
                    damageFactor = ((damageFactor < 0f) ? 1f : damageFactor);
                    // Medicine is wanted only when the prisoner is dangerous enough and either has
                    // no relaxant hediff at all or has one above 0.4 severity.
                    if (Prisoner.GetStatValue(StatDefOf.MeleeDPS) > 2f * damageFactor && ((Prisoner.health != null && Prisoner.health.hediffSet != null && Prisoner.health.hediffSet.hediffs != null && Prisoner.health.hediffSet.hediffs.Any((Hediff x) => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Relaxant.defName && x.Severity > 0.4f)) || !Prisoner.health.hediffSet.hediffs.Any((Hediff x) => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Relaxant.defName)))
                    {
                        if (pawn.Reserve(job.GetTarget(TargetIndex.B).Thing, job, 1, 1, null, errorOnFailed))
                        {
                            usingMedicineHerbal = true;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs after reservations, so usingMedicineHerbal is already known; the inventory check
        /// decides whether the medicine toils walk to the item or take it straight from the
        /// warden's pack.
        /// </summary>
        public override void Notify_Starting()
        {
            base.Notify_Starting();
            if (usingMedicineHerbal)
            {
                usingFromInventory = (pawn.inventory != null && pawn.inventory.Contains(base.TargetThingB));
            }
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDespawnedOrNull(TargetIndex.A);
            // On any job end, a prisoner still in the resistance mental state is recovered from
            // it, and the warden's hostility response is put back.
            AddFinishAction(delegate
            {
                if (Prisoner.mindState != null && Prisoner.mindState.mentalStateHandler != null && Prisoner.mindState.mentalStateHandler.CurState != null && Prisoner.mindState.mentalStateHandler.CurState.def != null && Prisoner.mindState.mentalStateHandler.CurState.def.defName == KUKKOLO_DefOf.KUKKOLO_Resistance.defName)
                {
                    Prisoner.mindState.mentalStateHandler.CurState.RecoverFromState();
                }
                if (pawn.playerSettings != null && hostilityResponseCaptured)
                {
                    // Restores the value captured before the attack. If the job ends before that
                    // capture, the warden's setting is left untouched.
                    pawn.playerSettings.hostilityResponse = hostilityResponseBackUp;
                }

            });
            // Stamps the prisoner's private lastInteractionTime with the current tick through
            // reflection; if the field cannot be found, nothing is written.
            Toil toil = Toils_General.DoAtomic(delegate
            {
                if (Prisoner != null && Prisoner.interactions != null)
                {
                    FieldInfo f = AccessTools.Field(typeof(Pawn_InteractionsTracker), "lastInteractionTime");
                    if (f!=null)
                    {
                        int ticksGame = Find.TickManager.TicksGame;
                        f.SetValue(Prisoner.interactions, ticksGame);
                    }
                }
            });
            yield return toil;


            if (usingMedicineHerbal)
            {
                if (usingFromInventory)
                {
                    // job.count is set to 1 before carrying so that exactly one unit is split off
                    // the stack, in both the inventory and the ground branch.
                    yield return Toils_General.DoAtomic(delegate
                    {
                        job.count = 1;
                    });
                    //start carring the medication.
                    yield return StartCarryThing(TargetIndex.B, putRemainderInQueue: false, subtractNumTakenFromJobCount: false, failIfStackCountLessThanJobCount: false);

                }
                else
                {
                    // The ground branch reserves one unit of the medicine, walks to it and fails
                    // if it becomes forbidden.
                    yield return Toils_Reserve.Reserve(TargetIndex.B, 1, 1, null);
                    yield return Toils_Goto.GotoThing(TargetIndex.B, PathEndMode.ClosestTouch).FailOnForbidden(TargetIndex.B);
                    yield return Toils_General.DoAtomic(delegate
                    {
                        job.count = 1;
                    });

                    //start carring the medication.
                    yield return Toils_Haul.StartCarryThing(TargetIndex.B, putRemainderInQueue: false, subtractNumTakenFromJobCount: false, failIfStackCountLessThanJobCount: false);
                }


                // Kept in a variable because the placing toil below takes it as the toil to go
                // back to when placing fails or is incomplete.
                Toil carryToCellCash = Toils_Haul.CarryHauledThingToCell(TargetIndex.A, PathEndMode.Touch);
                yield return carryToCellCash;



                // Records the carried unit in job.placedThings before it is set down, so
                // destroyMedicine can still find it once it is no longer carried; an existing list
                // is left alone.
                Toil prepareWorkSite = Toils_General.DoAtomic(delegate
                {
                    if (job.placedThings == null && pawn.carryTracker != null && pawn.carryTracker.CarriedThing != null)
                    {
                        Thing t = pawn.carryTracker.CarriedThing;
                        if (t != null)
                        {
                            job.placedThings = new List<ThingCountClass>
                                {
                                    new ThingCountClass(t, t.stackCount)
                                };
                        }
                    }
                });

                yield return prepareWorkSite;
                // A 120-tick wait with a progress bar over the prisoner and the needle sound at
                // its start.
                Toil doWork = Toils_General.Wait(120);
                doWork.WithProgressBarToilDelay(TargetIndex.A, false, -0.5f);
                doWork.PlaySoundAtStart(KUKKOLO_DefOf.KUKKOLO_Needle);
                yield return doWork;


                yield return Toils_Haul.PlaceHauledThingInCell(TargetIndex.A, carryToCellCash, storageMode: false);

                // Every recorded thing is destroyed and the list cleared; if the list was never
                // filled, a warning is logged and the medicine stays where it was placed.
                Toil destroyMedicine = Toils_General.DoAtomic(delegate
                {
                    if (job.placedThings == null)
                    {
                        Log.Warning("[KUKKOLO] job.placedThings is null!");

                        return;
                    }
                    foreach (ThingCountClass placedThing in job.placedThings)
                    {
                        placedThing.thing.Destroy();
                    }
                    job.placedThings.Clear();
                });

                yield return destroyMedicine;
                //Apply medicine
                Toil applyMedicine = Toils_General.DoAtomic(delegate
                {
                    // Only flesh prisoners are treated.
                    if (Prisoner != null && Prisoner.RaceProps != null && Prisoner.RaceProps.IsFlesh && Prisoner.health != null && Prisoner.health.hediffSet != null && Prisoner.health.hediffSet.hediffs != null)
                    {
                        var relaxant = Prisoner.health.hediffSet.hediffs.Where((Hediff x) => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Relaxant.defName).FirstOrDefault();
                        // An existing relaxant is topped up to full severity instead of adding a
                        // second copy.
                        if (relaxant != null)
                        {
                            relaxant.Severity = 1f;
                        }
                        else
                        {
                            // forceDowned is set to true only for the duration of the hediff add
                            // and is cleared right after it.
                            Prisoner.health.forceDowned = true;


                            relaxant = HediffMaker.MakeHediff(def: KUKKOLO_DefOf.KUKKOLO_Relaxant, pawn: Prisoner);
                            if (relaxant != null)
                            {
                                Tool.AddHediff(Prisoner, relaxant);
                            }
                            Prisoner.health.forceDowned = false;

                        }
                    }
                });
                yield return applyMedicine;
            }
            else
            {
                // Without medicine, the warden just walks up to the prisoner.
                yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.ClosestTouch);
            }


            // The setting is captured only here, so a job that ends earlier leaves the warden's
            // hostility response untouched.
            Toil ignoreHostility = Toils_General.DoAtomic(delegate
            {
                if (pawn.playerSettings != null)
                {
                    hostilityResponseBackUp = pawn.playerSettings.hostilityResponse;
                    hostilityResponseCaptured = true;
                    pawn.playerSettings.hostilityResponse = HostilityResponseMode.Ignore;
                }
            });
            yield return ignoreHostility;




            // Marks the prisoner as interacted with now and adds one to its daily count, keeping
            // that count for the write-back at the end.
            yield return Toils_General.DoAtomic(delegate
            {
                if (Prisoner != null && Prisoner.mindState != null)
                {
                    Prisoner.mindState.lastAssignedInteractTime = Find.TickManager.TicksGame;
                    Prisoner.mindState.interactionsToday += 1;
                    interactionsToday = Prisoner.mindState.interactionsToday;
                }

            });

            yield return Toils_Misc.ThrowColonistAttackingMote(TargetIndex.A);
            // The hit action runs on every tick the warden is adjacent; TryMeleeAttack returns
            // true only when an attack is actually made, so counting happens once per swing.
            yield return FollowAndMeleeAttack(TargetIndex.A, TargetIndex.None, delegate
            {
                if (pawn.meleeVerbs.TryMeleeAttack(Prisoner, job.verbToUse))
                {
                    // Stops counting if this driver is no longer the warden's current one, or if
                    // the prisoner's interaction mode is no longer the education mode.
                    if (pawn.CurJob == null || pawn.jobs.curDriver != this || (Prisoner.guest != null && Prisoner.guest.interactionMode != null && Prisoner.guest.interactionMode.defName != KUKKOLO_DefOf.KUKKOLO_EducationMode.defName))
                    {
                        return;
                    }
                    numMeleeAttacksMade++;

                    // Both limits must be met, so a job with maxNumMeleeAttacks of 5 ends on the
                    // fifth hit, while one with 1 still needs three hits.
                    if (numMeleeAttacksMade >= job.maxNumMeleeAttacks && numMeleeAttacksMade >= 3)
                    {
                        //loser mental crack: if target pawn is the loser.
                        if (Prisoner != null && Prisoner.health != null && Prisoner.health.hediffSet != null && Prisoner.health.hediffSet.hediffs != null)
                        {
                            // Only prisoners registered in LoserCatalog by thingIDNumber get the
                            // crack adjustment; the catalog's stored severity is the source of
                            // truth and is copied onto the hediff first.
                            if (LoserCatalog.loserDictionary.ContainsKey(Prisoner.thingIDNumber))
                            {
                                HediffWithComps hediffWithComps = Prisoner.health.hediffSet.GetFirstHediffOfDef(KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal) as HediffWithComps;
                                if (hediffWithComps != null)
                                {
                                    hediffWithComps.Severity = LoserCatalog.loserDictionary[Prisoner.thingIDNumber].severity;
                                    
                                    // Mental toughness is read from the first comp of the crack
                                    // comp type on the hediff and scales each increase.
                                    float mentalTtoughness=hediffWithComps.comps.Where(x=>x is KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal).Cast<KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal>().FirstOrDefault().mentalTtoughness;
                                    // Growth slows as severity rises: +0.03, +0.015 or +0.01 times
                                    // toughness. For example, with toughness 2 a severity of 0.08
                                    // becomes 0.14, then 0.17 on the next successful job. Each
                                    // result is saved back to the catalog.
                                    if (hediffWithComps.Severity <= 0.1f)

                                    {
                                        hediffWithComps.Severity +=  0.03f * mentalTtoughness;
                                        LoserCatalog.loserDictionary[Prisoner.thingIDNumber].severity = hediffWithComps.Severity;
                                    }
                                    else if (hediffWithComps.Severity <= 0.5f)
                                    {
                                        hediffWithComps.Severity += 0.015f * mentalTtoughness;
                                        LoserCatalog.loserDictionary[Prisoner.thingIDNumber].severity = hediffWithComps.Severity;
                                    }
                                    else {
                                        hediffWithComps.Severity += 0.01f * mentalTtoughness;
                                        LoserCatalog.loserDictionary[Prisoner.thingIDNumber].severity = hediffWithComps.Severity;
                                    }
                                }
                            }
                        }
                        if (pawn.story != null && pawn.story.traits != null && pawn.story.traits.allTraits != null)
                        {
                            // An undamaged warden with Bloodlust, Abrasive, or any trait whose
                            // defName contains "Sazohist" in any letter case gains 0.35 joy.
                            if (noDamage)
                            {
                                if (pawn.story.traits.allTraits.Any((Trait x) => x != null && x.def != null && (x.def.defName == TraitDefOf.Bloodlust.defName || x.def.defName == TraitDefOf.Abrasive.defName || Regex.IsMatch(x.def.defName, "Sazohist", RegexOptions.IgnoreCase))))
                                {
                                    if (pawn.needs != null)
                                    {
                                        Need_Joy need_Joy = pawn.needs.TryGetNeed<Need_Joy>();
                                        if (need_Joy != null)
                                        {
                                            need_Joy.GainJoy(0.35f, KUKKOLO_DefOf.KUKKOLO_JoyKind);
                                        }
                                    }
                                }
                            }
                            // A damaged warden insults unless Kind. Otherwise, which covers an
                            // undamaged warden or a damaged Kind one, UnityEngine.Random.value
                            // above 0.66 (about one job in three) triggers an insult from the
                            // cruel traits above or kind words from anyone else.
                            if (!noDamage && !pawn.story.traits.allTraits.Any((Trait x) => x != null && x.def != null && (x.def.defName == TraitDefOf.Kind.defName)))
                            {
                                pawn.interactions.TryInteractWith(Prisoner, KUKKOLO_DefOf.KUKKOLO_Insult);
                            }
                            else if (value > 0.66f)
                            {
                                if (pawn.interactions != null && Prisoner != null)
                                {
                                    if (pawn.story.traits.allTraits.Any((Trait x) => x != null && x.def != null && (x.def.defName == TraitDefOf.Bloodlust.defName || x.def.defName == TraitDefOf.Abrasive.defName || Regex.IsMatch(x.def.defName, "Sazohist", RegexOptions.IgnoreCase))))
                                    {
                                        pawn.interactions.TryInteractWith(Prisoner, KUKKOLO_DefOf.KUKKOLO_Insult);
                                    }
                                    else
                                    {
                                        pawn.interactions.TryInteractWith(Prisoner, KUKKOLO_DefOf.KUKKOLO_KindWords);
                                    }
                                }
                            }
                        }
                        // The cached daily count is written back, so whatever it became during the
                        // attacks, the job leaves it at the value set before the fight.
                        Prisoner.mindState.lastAssignedInteractTime = Find.TickManager.TicksGame;
                        Prisoner.mindState.interactionsToday = interactionsToday;
                        EndJobWith(JobCondition.Succeeded);

                    }
                }
            }).FailOnDestroyedOrNull(TargetIndex.A);
        }

        /// <summary>
        /// Any damage to the warden during this job marks it as damaged; the damage info itself is
        /// not inspected.
        /// </summary>
        public override void Notify_DamageTaken(DamageInfo d)
        {
            noDamage = false;
        }
        /// <summary>
        /// Never completes by itself; it ends through ReadyForNextToil when the target is gone,
        /// invisible or downed, or through the hit action ending the job.
        /// </summary>
        private static Toil FollowAndMeleeAttack(TargetIndex targetInd, TargetIndex standPositionInd, Action hitAction)
        {
            Toil followAndAttack = ToilMaker.MakeToil("FollowAndMeleeAttack");
            followAndAttack.tickAction = delegate
            {
                Pawn actor = followAndAttack.actor;
                Job curJob = actor.jobs.curJob;
                JobDriver curDriver = actor.jobs.curDriver;
                LocalTargetInfo target = curJob.GetTarget(targetInd);
                Thing thing = target.Thing;
                Pawn pawn = thing as Pawn;
                if (!thing.Spawned || (pawn != null && pawn.IsInvisible()))
                {
                    curDriver.ReadyForNextToil();
                    return;
                }
                LocalTargetInfo other = target;
                PathEndMode peMode = PathEndMode.Touch;
                // TargetIndex.None is 0, so a stand position is used only when one is passed and
                // valid, and then the warden paths onto that cell instead of touching the target.
                if (standPositionInd != 0)
                {
                    LocalTargetInfo target2 = curJob.GetTarget(standPositionInd);
                    if (target2.IsValid)
                    {
                        other = target2;
                        peMode = PathEndMode.OnCell;
                    }
                }
                // Re-paths when the destination changed, or when the warden has stopped without
                // being in touch range, and waits for the next tick before attacking.
                if (other != actor.pather.Destination || (!actor.pather.Moving && !actor.CanReachImmediate(target, PathEndMode.Touch)))
                {
                    actor.pather.StartPath(other, peMode);
                    return;
                }
                if (actor.CanReachImmediate(target, PathEndMode.Touch))
                {
                    // A downed target ends the attacks unless the job allows killing incapacitated
                    // targets.
                    if (pawn != null && pawn.health != null && pawn.Downed && !curJob.killIncappedTarget)
                    {
                        curDriver.ReadyForNextToil();
                        return;
                    }
                    hitAction();
                }
            };
            followAndAttack.activeSkill = () => SkillDefOf.Melee;
            followAndAttack.defaultCompleteMode = ToilCompleteMode.Never;
            return followAndAttack;
        }

        /// <summary>
        /// Starts carrying up to job.count of the target B thing and then points the target index
        /// at the carried thing, because a partial pickup splits off a new Thing.
        /// </summary>
        private static Toil StartCarryThing(TargetIndex haulableInd, bool putRemainderInQueue = false, bool subtractNumTakenFromJobCount = false, bool failIfStackCountLessThanJobCount = false, bool reserve = true)
        {
            Toil toil = ToilMaker.MakeToil("StartCarryThing");
            toil.initAction = delegate
            {
                Pawn actor = toil.actor;
                Job curJob = actor.jobs.curJob;
                Thing thing = curJob.GetTarget(haulableInd).Thing;
                // An empty stack ends the job as incompletable; a count of zero or less is logged
                // and forced to 1.
                if (thing.stackCount == 0)
                {
                    Log.Message(actor + " tried to start carry " + thing + " which had stackcount 0.");
                    actor.jobs.EndCurrentJob(JobCondition.Incompletable);
                    return;
                }
                if (actor.jobs.curJob.count <= 0)
                {
                    Log.Error("Invalid count: " + actor.jobs.curJob.count + ", setting to 1. Job was " + actor.jobs.curJob);
                    actor.jobs.curJob.count = 1;
                }
                if (curJob.count == 0)
                {
                    throw new Exception("StartCarryThing job had count = " + curJob.count + ". Job: " + curJob);
                }
                // A warden with no carrying space for this def throws.
                int availableStackSpace = actor.carryTracker.AvailableStackSpace(thing.def);
                if (availableStackSpace == 0)
                {
                    throw new Exception("StartCarryThing got availableStackSpace " + availableStackSpace + " for haulTarg " + thing + ". Job: " + curJob);
                }
                if (failIfStackCountLessThanJobCount && thing.stackCount < curJob.count)
                {
                    actor.jobs.curDriver.EndJobWith(JobCondition.Incompletable);
                    return;
                }
                // Takes the smallest of job count, free space and stack size; with count 1, space
                // 75 and a stack of 10, one unit is taken.
                int numToTake = UnityEngine.Mathf.Min(curJob.count, availableStackSpace, thing.stackCount);
                if (numToTake <= 0)
                {
                    throw new Exception("StartCarryThing desiredNumToTake = " + numToTake);
                }
                int stackCount = thing.stackCount;
                int numTaken = actor.carryTracker.TryStartCarry(thing, numToTake, reserve);
                if (numTaken == 0)
                {
                    actor.jobs.EndCurrentJob(JobCondition.Incompletable);
                }
                // When part of the stack is left, the rest is either queued on the target index
                // with its remaining count, or the reservation on the leftover stack is released
                // so other jobs can use it.
                if (numTaken < stackCount)
                {
                    int remainder = curJob.count - numTaken;
                    if (putRemainderInQueue && remainder > 0)
                    {
                        curJob.GetTargetQueue(haulableInd).Insert(0, thing);
                        if (curJob.countQueue == null)
                        {
                            curJob.countQueue = new List<int>();
                        }
                        curJob.countQueue.Insert(0, remainder);
                    }
                    else if (actor.Map.reservationManager.ReservedBy(thing, actor, curJob))
                    {
                        actor.Map.reservationManager.Release(thing, actor, curJob);
                    }
                }
                if (subtractNumTakenFromJobCount)
                {
                    curJob.count -= numTaken;
                }
                curJob.SetTarget(haulableInd, actor.carryTracker.CarriedThing);
                actor.records.Increment(RecordDefOf.ThingsHauled);
            };
            return toil;
        }
        /// <summary>
        /// Wraps an Insult interaction in a toil; on success, an insulting-spree mental state on
        /// the actor records the tick and notes that its own target has been insulted.
        /// </summary>
        private static Toil InteractToil(Pawn pawn, Pawn target)
        {
            return Toils_General.Do(delegate
            {
                if (pawn.interactions.TryInteractWith(target, InteractionDefOf.Insult))
                {
                    MentalState_InsultingSpree spree = pawn.MentalState as MentalState_InsultingSpree;
                    if (spree != null)
                    {
                        spree.lastInsultTicks = Find.TickManager.TicksGame;
                        if (spree.target == target)
                        {
                            spree.insultedTargetAtLeastOnce = true;
                        }
                    }
                }
            });
        }
    }
}
