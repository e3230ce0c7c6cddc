// Stand-in for the host game's toil makers (ToilMaker, Toils_General, Toils_Goto, Toils_Haul, Toils_Jump, Toils_Reserve, Toils_Misc).
using System;
using RimWorld;

namespace Verse.AI
{
    public static partial class ToilMaker
    {
        public static Toil MakeToil(string debugName = "Unnamed") => new Toil { debugName = debugName };
    }

    public static partial class Toils_General
    {
        public static Toil Wait(int ticks, TargetIndex face = TargetIndex.None) =>
            new Toil { debugName = "Wait", defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };
        public static Toil Do(Action action) => new Toil { debugName = "Do", initAction = action };
        public static Toil DoAtomic(Action action) => new Toil { debugName = "DoAtomic", initAction = action, atomicWithPrevious = true };
        public static Toil Label() => new Toil { debugName = "Label" };
    }

    public static partial class Toils_Goto
    {
        public static Toil GotoThing(TargetIndex ind, PathEndMode peMode, bool canGotoSpawnedParent = false)
        {
            Toil toil = new Toil { debugName = "GotoThing" };
            // Sets the actor's position to the target cell at once and ends in the default Instant
            // mode. The game's toil starts the pather instead and ends when the pather arrives.
            toil.initAction = () => { Pawn actor = toil.actor; LocalTargetInfo t = actor.jobs.curJob.GetTarget(ind); if (t.IsValid) actor.Position = t.Cell; };
            return toil;
        }
        public static Toil GotoCell(TargetIndex ind, PathEndMode peMode)
        {
            Toil toil = new Toil { debugName = "GotoCell" };
            toil.initAction = () => { Pawn actor = toil.actor; LocalTargetInfo t = actor.jobs.curJob.GetTarget(ind); if (t.IsValid) actor.Position = t.Cell; };
            return toil;
        }
        public static Toil Goto(TargetIndex ind, PathEndMode peMode) => GotoCell(ind, peMode);
    }

    public static partial class Toils_Haul
    {
        public static Toil StartCarryThing(TargetIndex haulableInd, bool putRemainderInQueue = false, bool subtractNumTakenFromJobCount = false, bool failIfStackCountLessThanJobCount = false, bool reserve = true, bool canTakeFromInventory = false)
        {
            Toil toil = new Toil { debugName = "StartCarryThing" };
            toil.initAction = () => { Pawn actor = toil.actor; Thing t = actor.jobs.curJob.GetTarget(haulableInd).Thing; if (t != null) actor.carryTracker.TryStartCarry(t); };
            return toil;
        }
        public static Toil CarryHauledThingToCell(TargetIndex squareIndex, PathEndMode pathEndMode = PathEndMode.ClosestTouch)
        {
            Toil toil = new Toil { debugName = "CarryHauledThingToCell" };
            toil.initAction = () => { Pawn actor = toil.actor; LocalTargetInfo t = actor.jobs.curJob.GetTarget(squareIndex); if (t.IsValid) actor.Position = t.Cell; };
            return toil;
        }
        public static Toil PlaceHauledThingInCell(TargetIndex cellInd, Toil nextToilOnPlaceFailOrIncomplete, bool storageMode, bool tryStoreInSameStorageIfSpotCantHoldWholeStack = false)
        {
            Toil toil = new Toil { debugName = "PlaceHauledThingInCell" };
            // Drops at the target cell here and ignores storageMode and the fallback toil, which
            // the game's toil uses when placing fails.
            toil.initAction = () => { Pawn actor = toil.actor; actor.carryTracker.TryDropCarriedThing(actor.jobs.curJob.GetTarget(cellInd).Cell, ThingPlaceMode.Direct, out Thing _); };
            return toil;
        }
    }

    public static partial class Toils_Jump
    {
        public static Toil JumpIf(Toil jumpTarget, Func<bool> condition)
        {
            Toil toil = new Toil { debugName = "JumpIf" };
            toil.initAction = () => { if (condition()) toil.actor.jobs.curDriver.JumpToToil(jumpTarget); };
            return toil;
        }
        public static Toil Jump(Toil jumpTarget)
        {
            Toil toil = new Toil { debugName = "Jump" };
            toil.initAction = () => toil.actor.jobs.curDriver.JumpToToil(jumpTarget);
            return toil;
        }
    }

    public static partial class Toils_Reserve
    {
        /// <summary>
        /// Has no action here, so nothing is reserved or released; the game's toils reserve or
        /// release the target.
        /// </summary>
        public static Toil Reserve(TargetIndex ind, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool ignoreOtherReservations = false) => new Toil { debugName = "Reserve" };
        public static Toil Release(TargetIndex ind) => new Toil { debugName = "Release" };
    }

    public static partial class Toils_Misc
    {
        public static Toil ThrowColonistAttackingMote(TargetIndex target) => new Toil { debugName = "ThrowColonistAttackingMote" };
    }
}
