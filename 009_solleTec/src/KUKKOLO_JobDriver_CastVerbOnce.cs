/*
 * Runs a cast-verb job that holds fire while an explosive projectile already on the map is near
 * the target. The pawn moves to a cast position. If a shell is within its own explosion radius of
 * the target, the pawn waits before casting. The cast itself fails the job while such a shell is
 * still there. The check applies only when the job's verb launches a projectile whose default
 * class is explosive.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace solleTec;

public class KUKKOLO_JobDriver_CastVerbOnce : JobDriver_CastVerbOnce
{
    protected override IEnumerable<Toil> MakeNewToils()
    {
        this.FailOnDespawnedOrNull(TargetIndex.A);

        yield return Toils_Combat.GotoCastPosition(TargetIndex.A, TargetIndex.B, false);
        
        // Fails the job whenever any explosive projectile on the map lies within its
        // explosionRadius of the target's position. The distance is taken from the shell's current
        // position, not its landing point.
        Toil castVerbToil = Toils_Combat.CastVerb(TargetIndex.A, true).FailOn(delegate ()
        {
            Job curJob = this.job;
			if (curJob != null && curJob.verbToUse is Verb_LaunchProjectile)
            {
                if (pawn.Position.IsValid && pawn.Map != null && curJob.targetA.Thing != null)
                {
                    if (curJob.targetA.Thing.Position.IsValid && curJob.targetA.Thing.Map != null)
                    {
                        Verb_LaunchProjectile curVerb = (Verb_LaunchProjectile)curJob.verbToUse;
                        if (curVerb != null && curVerb.Projectile != null && typeof(Projectile_Explosive).IsAssignableFrom(curVerb.verbProps.defaultProjectile.thingClass) && pawn.Map.listerThings != null && pawn.Map.listerThings != null)
						{
                            var things = pawn.Map.listerThings.ThingsInGroup(ThingRequestGroup.ProjectileInteractable).Where(x => x is Projectile_Explosive).Cast<Projectile_Explosive>();
                            foreach (var explosiveShell in things)
                            {
                                if (explosiveShell.def != null && explosiveShell.def.projectile != null)
                                {
                                    if (explosiveShell.Position.IsValid && explosiveShell.Map != null)
                                    {
                                        // e.g. a shell 3 cells from the target with
                                        // explosionRadius 3.9 counts as near; one 4.5 cells away
                                        // does not.
                                        if ((float)(curJob.targetA.Thing.Position - explosiveShell.Position).LengthHorizontal <= explosiveShell.def.projectile.explosionRadius)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        });
        // Same test with the result inverted: with no shell near the target, control jumps to the
        // cast toil; otherwise it falls through to the wait.
        yield return Toils_Jump.JumpIf(castVerbToil, delegate ()
        {
            Job curJob = this.job;
            if (curJob != null && curJob.verbToUse is Verb_LaunchProjectile)
            {
                if (pawn.Position.IsValid && pawn.Map != null && curJob.targetA.Thing != null)
                {
                    if (curJob.targetA.Thing.Position.IsValid && curJob.targetA.Thing.Map != null)
                    {
                        Verb_LaunchProjectile curVerb = (Verb_LaunchProjectile)curJob.verbToUse;
                        if (curVerb != null && curVerb.Projectile != null && typeof(Projectile_Explosive).IsAssignableFrom(curVerb.verbProps.defaultProjectile.thingClass) && pawn.Map.listerThings != null && pawn.Map.listerThings != null)
                        {
                            var things = pawn.Map.listerThings.ThingsInGroup(ThingRequestGroup.ProjectileInteractable).Where(x => x is Projectile_Explosive).Cast<Projectile_Explosive>();
                            foreach (var explosiveShell in things)
                            {
                                if (explosiveShell.def != null && explosiveShell.def.projectile != null)
                                {
                                    if (explosiveShell.Position.IsValid && explosiveShell.Map != null)
                                    {
                                        if ((float)(curJob.targetA.Thing.Position - explosiveShell.Position).LengthHorizontal <= explosiveShell.def.projectile.explosionRadius)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }); // 被弾ウェイト
        // After 100 ticks the cast toil runs, and its fail condition ends the job if a shell is
        // still near.
        Toil waitToil = Toils_General.Wait(100);

        yield return waitToil;
        yield return castVerbToil;
    }

    /// <summary>
    /// No reservations are made, so several pawns can run this job on the same target at once.
    /// </summary>
    public override bool TryMakePreToilReservations(bool errorOnFailed)
    {
        return true;
    }
}
