/*
 * Keeps a heart-caused cardiac arrest pinned at full severity. It switches between a missing-heart
 * lock and a traumatic-heart lock as the heart changes. While blood pumping has active support,
 * the lock only stabilizes supported systems. Every tickInterval ticks it reads the heart status.
 * A lock that no longer fits either adds the other lock kind through
 * BridgeHediffUtility.EnsureHediff and then removes itself, or simply removes itself once the
 * heart is whole.
 */
using Verse;
using RimWorld;
using MIFB.Defs;
using MIFB.Utilities;

namespace MIFB.Health
{
    public sealed class HediffComp_HeartArrestLock : HediffComp
    {
        private HediffCompProperties_HeartArrestLock Props
        {
            get { return (HediffCompProperties_HeartArrestLock)props; }
        }

        public override void CompPostPostAdd(DamageInfo? dinfo)
        {
            base.CompPostPostAdd(dinfo);
            // The lock starts at full severity as soon as it is added.
            parent.Severity = 1f;
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            Pawn pawn = parent.pawn;
            if (pawn == null || pawn.Dead)
            {
                return;
            }

            // A pawn that is destroyed, off every map, without a mind state or a shambler cannot
            // keep the lock, so it is removed at once.
            if (pawn.Destroyed || pawn.MapHeld == null || pawn.mindState == null || pawn.IsShambler)
            {
                pawn.health.RemoveHediff(parent);
                return;
            }

            // Supported pumping returns before the severity pin and the heart check, so under
            // support the lock neither resets its severity nor changes kind.
            if (LifeSupportBridgeUtility.HasActiveSupportForCapacity(pawn, PawnCapacityDefOf.BloodPumping))
            {
                LifeSupportBridgeUtility.StabilizeSupportedSystems(pawn);
                return;
            }

            // Outside support the severity is forced back to 1 on every tick, whatever lowered it.
            if (parent.Severity != 1f)
            {
                parent.Severity = 1f;
            }

            if (!pawn.IsHashIntervalTick(Props.tickInterval))
            {
                return;
            }

            HeartStatus heart = OrganStatusUtility.GetHeartStatus(pawn);

            switch (Props.mode)
            {
                // A missing-heart lock on a pawn that now has a damaged heart adds the traumatic
                // lock and then removes itself. With an undamaged heart it just removes itself.
                // While the heart is still missing it stays.
                case HeartArrestLockMode.MissingHeart:
                    if (!heart.MissingOrDestroyed)
                    {
                        if (!heart.IsFullHealth)
                        {
                            BridgeHediffUtility.EnsureHediff(pawn, MIFB_HediffDefOf.MIFB_TraumaticHeartCardiacArrest);
                        }

                        pawn.health.RemoveHediff(parent);
                    }

                    return;

                // A traumatic lock whose heart has become missing swaps itself for the
                // missing-heart lock, and a fully healthy heart ends it. A heart that is present
                // but damaged keeps the lock in place.
                case HeartArrestLockMode.TraumaticHeart:
                    if (heart.MissingOrDestroyed)
                    {
                        BridgeHediffUtility.EnsureHediff(pawn, MIFB_HediffDefOf.MIFB_MissingHeartCardiacArrest);
                        pawn.health.RemoveHediff(parent);
                    }
                    else if (heart.IsFullHealth)
                    {
                        pawn.health.RemoveHediff(parent);
                    }

                    return;
            }
        }
    }
}
