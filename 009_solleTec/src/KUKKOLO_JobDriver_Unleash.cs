/*
 * Frees the operation's rescue target from the container thing in target A. The worker walks onto
 * the holder's cell, waits 500 ticks with a progress bar and a sound, then respawns the held pawn
 * at the holder's position and deconstructs the holder; for a dead target it spawns the corpse
 * instead. The rescue target comes from the pawn's KUKKOLO_LordJob_OperationRecapture lord job and
 * is cached. The corpse is cached only once its inner pawn's ID matches the target. After the
 * release step, the lord job's unleasherdTick is stamped and the lord toil's duties are reissued.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace solleTec
{
    public class KUKKOLO_JobDriver_Unleash : JobDriver
    {
        private Thing holder;       // 対象（生きてるときコクーン、死んでるとき体）
        private Pawn rescueTarget;  // Lordの rescueTarget を起点にする
        private Corpse corpse;      // rescueTarget の Corpse のキャッシュ

        private const int WorkTimeTicks = 500;

        // holder: TargetA から取得
        private Thing Holder
        {
            get
            {
                if (holder == null)
                {
                    holder = job.GetTarget(TargetIndex.A).Thing;
                }
                return holder;
            }
        }

        // rescueTarget（Lordの捕虜保管ターゲット）
        private Pawn RescueTarget
        {
            get
            {
                // Only a null cache triggers a lookup, so once a target is found it stays fixed
                // for the rest of this driver's life.
                if (rescueTarget == null)
                {
                    Lord lord = pawn.GetLord();
                    KUKKOLO_LordJob_OperationRecapture job_OperationRecapture = null;
                    if (lord != null)
                    {
                        job_OperationRecapture = (lord.LordJob as KUKKOLO_LordJob_OperationRecapture);
                        rescueTarget = job_OperationRecapture.rescueTarget;
                    }
                }
                return rescueTarget;
            }
        }

        // Corpse（安全に使うため、死亡時のみ InnerPawn.ThingID で所属を確認してキャッシュ）
        private Corpse Corpse
        {
            get
            {
                // Yields null for an unknown or living target, so a non-null Corpse always means
                // the target is dead.
                if (RescueTarget == null || RescueTarget.Dead == false)
                {
                    return null;
                }

                // すでにcorpse確定ならそのまま使う
                if (corpse != null)
                {
                    return corpse;
                }

                // rescueTarget の親が Corpse なら、InnerPawn の ThingID で同一性を確認してからのみ採用
                if (RescueTarget.ParentHolder is Corpse c)
                {
                    // Matching thingIDNumber guards against caching a corpse that holds some other
                    // pawn.
                    if (c.InnerPawn != null && c.InnerPawn.thingIDNumber == RescueTarget.thingIDNumber)
                    {
                        corpse = c;
                    }
                }

                return corpse;
            }
        }

        private static List<Thing> otherThings = new List<Thing>();

        // =========================
        // 予約
        // =========================
        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // Refuses to start when the holder is missing, unspawned or off-map.
            if (job == null || Holder == null || Holder.Spawned == false || Holder.Map == null)
            {
                return false;
            }

            // 死亡時、holderがCorpse（またはholderが死体扱い）なら reserve しない
            if (Holder == Corpse)
            {
                // A holder that is the target's own corpse means there is nothing to open, so the
                // job refuses to start. Otherwise the holder is reserved for one pawn and the
                // whole stack.
                return false;
            }

            // 生存時: holder を予約
            return pawn.Reserve(Holder, job, 1, -1, null, errorOnFailed);
        }

        // =========================
        // Toils
        // =========================
        protected override IEnumerable<Toil> MakeNewToils()
        {
            // 「holderへ接近」トイル
            Toil gotoHolder = Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.OnCell)
                .FailOnForbidden(TargetIndex.A);
            yield return gotoHolder;

            // 作業者のごとく演出（pickup / open）
            Toil wait = Toils_General.Wait(WorkTimeTicks);
            wait.WithProgressBarToilDelay(TargetIndex.A);
            wait.PlaySustainerOrSound(() => KUKKOLO_DefOf.PickHit);

            // Wraps the wait so it fails if the holder despawns, is destroyed, or can no longer be
            // touched from its cell, which keeps the release step from running against a vanished
            // holder.
            yield return ToilFailConditions.FailOnCannotTouch(
                ToilFailConditions.FailOnDestroyedOrNull(
                    ToilFailConditions.FailOnDespawnedOrNull(wait, TargetIndex.A),
                    TargetIndex.A
                ),
                TargetIndex.A,
                PathEndMode.OnCell
            );

            // 実リリース
            Toil toil = Toils_General.DoAtomic(delegate
            {
                // A release happens only when the target, or its corpse, is among the holder's
                // nested things and is itself unspawned with no map, meaning it is still inside.
                var containedThings = Tool.GetCorrectNestedThings<Thing>(Holder, null, false, true);

                // pawn_L : 死亡時：Corpseだけ放出
                if (RescueTarget != null && RescueTarget.Dead && Corpse != null && Corpse.Spawned == false && Corpse.Map == null &&
                    containedThings.Contains(Corpse))
                {
                    IntVec3 position = Holder.Position;
                    // Spawns the corpse on the holder's cell, rotated opposite to the worker and
                    // pushing aside whatever stands there, before the holder is deconstructed.
                    GenSpawn.Spawn(Corpse, position, pawn.Map, pawn.Rotation.Opposite, WipeMode.VanishOrMoveAside, false);
                    Holder.Destroy(DestroyMode.Deconstruct);
                    EndJobWith(JobCondition.Succeeded);
                }
                // pawn_L : 生存時
                else if (RescueTarget != null && RescueTarget.Dead == false && RescueTarget.Spawned == false &&
                    RescueTarget.Map == null && containedThings.Contains(RescueTarget))
                {
                    IntVec3 position = Holder.Position;
                    // Same release for a living target: it reappears on the holder's cell before
                    // the holder is removed.
                    GenSpawn.Spawn(RescueTarget, position, pawn.Map, pawn.Rotation.Opposite, WipeMode.VanishOrMoveAside, false);
                    Holder.Destroy(DestroyMode.Deconstruct);
                    EndJobWith(JobCondition.Succeeded);
                }

                // Runs whether or not a release happened. It records the tick and refreshes every
                // member's duty through the current recapture lord toil, if that is the active
                // toil.
                Lord lord = pawn.GetLord();
                if (lord != null)
                {
                    var lordJob = lord.LordJob as KUKKOLO_LordJob_OperationRecapture;
                    lordJob.unleasherdTick = Find.TickManager.TicksGame;
                    KUKKOLO_LordToil_OperationRecapture recaptureToil = lord.CurLordToil as KUKKOLO_LordToil_OperationRecapture;
                    if (recaptureToil != null)
                    {
                        recaptureToil.UpdateAllDuties();
                    }
                }
            });

            yield return toil;
        }

        // =========================
        // miscs
        // =========================
        public override bool PlayerInterruptable
        {
            get
            {
                return false;
            }
        }
    }
}
