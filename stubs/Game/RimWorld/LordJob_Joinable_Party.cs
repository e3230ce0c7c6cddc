// Stand-in for the host game's LordJob_Joinable_Party: colonists gathered at a party, a kind of gathering.
using Verse.AI.Group;

namespace RimWorld
{
    public partial class LordJob_Joinable_Party : LordJob_Joinable_Gathering
    {
        public override StateGraph CreateGraph() => new StateGraph();
    }
}
