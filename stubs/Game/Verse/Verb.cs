// Stand-in for the host game's Verb: its caster and properties; a cast or an order stores its target.
namespace Verse
{
    public partial class Verb : ITargetingSource
    {
        public Tool tool;
        public LocalTargetInfo CurrentTarget => currentTarget;
        public bool IsMeleeAttack => verbProps != null && verbProps.IsMeleeAttack;
        public virtual bool CanHitTargetFrom(IntVec3 root, LocalTargetInfo targ) => CanHitTarget(targ);
        public VerbProperties verbProps;
        public Thing caster;
        /// <summary>The target of the cast started last.</summary>
        public LocalTargetInfo currentTarget = LocalTargetInfo.Invalid;
        /// <summary>The target the caster was last ordered to cast at.</summary>
        public LocalTargetInfo orderedTarget = LocalTargetInfo.Invalid;
        public Thing Caster => caster;
        public Pawn CasterPawn => caster as Pawn;
        public bool CasterIsPawn => caster is Pawn;
        public Verb GetVerb => this;
        public virtual ITargetingSource DestinationSelector => null;
        public virtual bool Available() => caster != null;
        public virtual bool CanHitTarget(LocalTargetInfo targ) => targ.IsValid && (verbProps.range <= 0f || caster.Position.DistanceTo(targ.Cell) <= verbProps.range);
        public bool TryStartCastOn(LocalTargetInfo castTarg, bool surpriseAttack = false, bool canHitNonTargetPawns = true, bool preventFriendlyFire = false, bool nonInterruptingSelfCast = false)
        {
            if (!Available() || !castTarg.IsValid) return false;
            currentTarget = castTarg;
            return true;
        }
        public virtual void OrderForceTarget(LocalTargetInfo target) => orderedTarget = target;
        protected virtual bool TryCastShot() => false;
        /// <summary>The warm-up of the started cast is over: the host fires its shot at the current target.</summary>
        public virtual void WarmupComplete() { TryCastShot(); }
    }
}
