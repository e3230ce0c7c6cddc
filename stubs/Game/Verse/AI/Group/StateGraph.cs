// Stand-in for the host game's StateGraph: a lord job's toils and the transitions between them.
using System.Collections.Generic;

namespace Verse.AI.Group
{
    public partial class StateGraph
    {
        public List<LordToil> lordToils = new List<LordToil>();
        public List<Transition> transitions = new List<Transition>();
        public LordToil StartingToil { get => lordToils.Count > 0 ? lordToils[0] : null; set { if (lordToils.Contains(value)) lordToils.Remove(value); lordToils.Insert(0, value); } }
        public void AddToil(LordToil toil) => lordToils.Add(toil);
        public void AddTransition(Transition transition, bool highPriority = false) { if (highPriority) transitions.Insert(0, transition); else transitions.Add(transition); }
    }
}
