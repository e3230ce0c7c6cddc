// Stand-in for the host game's work tables (Building, Building_WorkTable): a building holding a bill stack.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class Building_WorkTable : Building, IBillGiver
    {
        public BillStack billStack;
        public Building_WorkTable() { billStack = new BillStack(this); }
        public BillStack BillStack => billStack;
        public bool CurrentlyUsableForBills() => true;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ExposeData()
        {
            base.ExposeData();
        }
    }
}
