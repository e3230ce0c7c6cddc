// Stand-in for the host game's LordToil_AssaultColonyBreaching: raiders breach walls toward the colony.
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace RimWorld
{
    public partial class LordToil_AssaultColonyBreaching : LordToil
    {
        public LordToilData data;
        public LordToilData_AssaultColonyBreaching Data => (LordToilData_AssaultColonyBreaching)data;
        public void UpdateCurrentBreachTarget() { }
        public LordToil_AssaultColonyBreaching() { }
        public override void Init() { data = new LordToilData_AssaultColonyBreaching(lord); }
        public override void UpdateAllDuties() { }
    }
}
