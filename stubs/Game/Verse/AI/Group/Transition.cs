// Stand-in for the host game's Transition: a move between two lord toils when a trigger fires.
using System.Collections.Generic;

namespace Verse.AI.Group
{
    public partial class Transition
    {
        public List<LordToil> sources = new List<LordToil>();
        public LordToil target;
        public List<Trigger> triggers = new List<Trigger>();
        public List<TransitionAction> preActions = new List<TransitionAction>();
        public bool canMoveToSameState;
        /// <summary>
        /// updateDutiesIfMovedToSameState is ignored here, though RimWorld keeps it for moves back
        /// into the same toil.
        /// </summary>
        public Transition(LordToil firstSource, LordToil target, bool canMoveToSameState = false, bool updateDutiesIfMovedToSameState = true)
        { sources.Add(firstSource); this.target = target; this.canMoveToSameState = canMoveToSameState; }
        public void AddSource(LordToil source) => sources.Add(source);
        public void AddTrigger(Trigger trigger) => triggers.Add(trigger);
        public void AddPreAction(TransitionAction action) => preActions.Add(action);
    }

    public abstract partial class TransitionAction
    {
        public abstract void DoAction(Transition trans);
    }
}
