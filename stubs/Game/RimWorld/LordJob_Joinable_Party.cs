// Stand-in for the host game's LordJob_Joinable_Party: colonists gathered at a party.
using Verse.AI.Group;

namespace RimWorld
{
    public partial class LordJob_Joinable_Party : LordJob
    {
        public override StateGraph CreateGraph() => new StateGraph();
    }
}
