// Stand-in for the host game's LordJob_AssaultColony: raiders attack the colony.
using RimWorld;

namespace Verse.AI.Group
{
    public partial class LordJob_AssaultColony : LordJob
    {
        protected Faction assaulterFaction;
        protected bool canKidnap = true;
        protected bool canTimeoutOrFlee = true;
        protected bool sappers;
        protected bool useAvoidGridSmart;
        protected bool canSteal = true;
        protected bool breachers;
        protected bool canPickUpOpportunisticWeapons;
        public LordJob_AssaultColony() { }
        public LordJob_AssaultColony(Faction assaulterFaction, bool canKidnap = true, bool canTimeoutOrFlee = true, bool sappers = false, bool useAvoidGridSmart = false, bool canSteal = true, bool breachers = false, bool canPickUpOpportunisticWeapons = false)
        {
            this.assaulterFaction = assaulterFaction; this.canKidnap = canKidnap; this.canTimeoutOrFlee = canTimeoutOrFlee; this.sappers = sappers;
            this.useAvoidGridSmart = useAvoidGridSmart; this.canSteal = canSteal; this.breachers = breachers; this.canPickUpOpportunisticWeapons = canPickUpOpportunisticWeapons;
        }
        public virtual bool AddFleeToil => true;
        /// <summary>
        /// Builds a single assault toil, while RimWorld's graph also adds toils and transitions for
        /// fleeing, kidnapping and stealing that these flags control.
        /// </summary>
        public override StateGraph CreateGraph() { StateGraph g = new StateGraph(); g.AddToil(new LordToil_AssaultColony()); return g; }
    }
}
