// Stand-in for the host game's ToilFailConditions: end conditions added to toils and drivers.
using System;

namespace Verse.AI
{
    public static partial class ToilFailConditions
    {
        public static T FailOn<T>(this T f, Func<bool> condition) where T : IJobEndable { f.AddEndCondition(() => condition() ? JobCondition.Incompletable : JobCondition.Ongoing); return f; }
        public static T FailOn<T>(this T f, Func<Toil, bool> condition) where T : Toil { f.AddEndCondition(() => condition(f) ? JobCondition.Incompletable : JobCondition.Ongoing); return f; }
        public static bool DespawnedOrNull(this LocalTargetInfo target, Pawn actor) => target.HasThing ? !target.Thing.Spawned : !target.IsValid;
        public static T FailOnDespawnedOrNull<T>(this T f, TargetIndex ind) where T : IJobEndable { f.AddEndCondition(() => f.GetActor().jobs.curJob.GetTarget(ind).DespawnedOrNull(f.GetActor()) ? JobCondition.Incompletable : JobCondition.Ongoing); return f; }
        public static T FailOnDestroyedOrNull<T>(this T f, TargetIndex ind) where T : IJobEndable { f.AddEndCondition(() => { Thing t = f.GetActor().jobs.curJob.GetTarget(ind).Thing; return t == null || t.Destroyed ? JobCondition.Incompletable : JobCondition.Ongoing; }); return f; }
        /// <summary>
        /// Checks only for despawned or null here; the game also fails when the target is forbidden
        /// to the actor.
        /// </summary>
        public static T FailOnDespawnedNullOrForbidden<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOnDespawnedOrNull(ind);
        /// <summary>
        /// These helpers add no end condition here and return the toil or driver as given. The
        /// game's versions add checks such as forbidden, reachability, downed or mental state of
        /// the target.
        /// </summary>
        public static T FailOnForbidden<T>(this T f, TargetIndex ind) where T : IJobEndable => f;
        public static T FailOnCannotTouch<T>(this T f, TargetIndex ind, PathEndMode peMode) where T : IJobEndable => f;
        public static T FailOnDowned<T>(this T f, TargetIndex ind) where T : IJobEndable { f.AddEndCondition(() => f.GetActor().jobs.curJob.GetTarget(ind).Thing is Pawn p && p.Downed ? JobCondition.Incompletable : JobCondition.Ongoing); return f; }
        public static T FailOnMentalState<T>(this T f, TargetIndex ind) where T : IJobEndable => f;
        public static T FailOnNotDowned<T>(this T f, TargetIndex ind) where T : IJobEndable => f;
        public static T FailOnAggroMentalState<T>(this T f, TargetIndex ind) where T : IJobEndable => f;
        public static T FailOnSomeonePhysicallyInteracting<T>(this T f, TargetIndex ind) where T : IJobEndable => f;
        public static T FailOnNotCasualInterruptible<T>(this T f, TargetIndex ind) where T : IJobEndable => f;
        public static T FailOnDestroyedNullOrForbidden<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOnDestroyedOrNull(ind);
    }
}
