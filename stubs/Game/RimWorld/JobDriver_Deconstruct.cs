// Stand-in for the host game's JobDriver_Deconstruct: when the work is done the building is deconstructed.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class JobDriver_Deconstruct : JobDriver_RemoveBuilding
    {
        protected override DesignationDef Designation => DesignationDefOf.Deconstruct;
        protected override float TotalNeededWork => 60f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void FinishedRemoving() => Target.Destroy(DestroyMode.Deconstruct);
    }
}
