// Stand-in for the host game's LordJob_TradeWithColony: a trader caravan visiting the colony.
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI.Group;

namespace RimWorld
{
    public partial class LordJob_TradeWithColony : LordJob
    {
        private Faction faction;
        private IntVec3 chillSpot;
        public LordJob_TradeWithColony() { }
        public LordJob_TradeWithColony(Faction faction, IntVec3 chillSpot) { this.faction = faction; this.chillSpot = chillSpot; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override StateGraph CreateGraph()
        {
            StateGraph g = new StateGraph();
            LordToil_DefendPoint trade = new LordToil_DefendPoint(chillSpot);
            g.AddToil(trade);
            LordToil_ExitMap exit = new LordToil_ExitMap();
            g.AddToil(exit);
            Transition leave = new Transition(trade, exit);
            // The whole visit is one defend toil that leaves after a fixed 60000 ticks; the game's
            // graph has further toils and triggers.
            leave.AddTrigger(new Trigger_TicksPassed(60000));
            leave.AddPreAction(new TransitionAction_Message("MessageTraderCaravanLeaving".Translate(faction.Name)));
            g.AddTransition(leave);
            return g;
        }
    }
}
