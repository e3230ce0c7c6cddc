// Stand-in for the host game's LordToil: one stage of a lord job, giving duties to its pawns.
namespace Verse.AI.Group
{
    public abstract partial class LordToil
    {
        public bool useAvoidGrid;
        public Lord lord;
        public Map Map => lord?.Map;
        public abstract void UpdateAllDuties();
        public virtual void Init() { }
        public virtual void LordToilTick() { }
        public virtual void Cleanup() { }
        public virtual void Notify_PawnLost(Pawn victim, PawnLostCondition cond) { }
        public virtual bool AllowSatisfyLongNeeds => true;
    }

    public enum PawnLostCondition : byte { Undefined, Vanished, Incapped, Killed, MadePrisoner, ChangedFaction, ExitedMap, LeftVoluntarily, Drafted, ForcedToJoinOtherLord, ForcedByPlayerAction, ForcedByQuest, NoLongerEnteringTransportPods, MadeSlave, InMentalState, LordRejected }
}
