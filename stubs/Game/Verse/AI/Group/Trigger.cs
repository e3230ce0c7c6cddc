// Stand-in for the host game's lord triggers (Trigger, TriggerSignal, Trigger_Memo, Trigger_TicksPassed).
namespace Verse.AI.Group
{
    public enum TriggerSignalType : byte { Undefined, Tick, Memo, PawnDamaged, PawnArrestAttempted, PawnLost, BuildingDamaged, BuildingLost, FactionRelationsChanged, DormancyWakeup, Clamor, MechClusterDefeated, Signal }

    public struct TriggerSignal
    {
        public TriggerSignalType type;
        public string memo;
        public Thing thing;
        public static TriggerSignal ForTick => new TriggerSignal { type = TriggerSignalType.Tick };
        public static TriggerSignal ForMemo(string memo) => new TriggerSignal { type = TriggerSignalType.Memo, memo = memo };
    }

    public abstract partial class Trigger
    {
        public abstract bool ActivateOn(Lord lord, TriggerSignal signal);
    }

    public partial class Trigger_Memo : Trigger
    {
        private string memo;
        public Trigger_Memo(string memo) { this.memo = memo; }
        public override bool ActivateOn(Lord lord, TriggerSignal signal) => signal.type == TriggerSignalType.Memo && signal.memo == memo;
    }

    public partial class Trigger_TicksPassed : Trigger
    {
        private int duration;
        /// <summary>
        /// The count lives on the trigger and is never reset, unlike RimWorld, which keeps it in
        /// trigger data that is cleared when the source toil starts.
        /// </summary>
        private int ticksPassed;
        public Trigger_TicksPassed(int tickLimit) { duration = tickLimit; }
        public override bool ActivateOn(Lord lord, TriggerSignal signal)
        {
            if (signal.type != TriggerSignalType.Tick) return false;
            ticksPassed++;
            return ticksPassed >= duration;
        }
    }
}
