// Stand-in for the host game's bill work giver (WorkGiver_DoBill): whether a thing may be used as an ingredient of a bill.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class WorkGiver_DoBill
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsUsableIngredient(Thing t, Bill bill) => bill.IsFixedOrAllowedIngredient(t);
    }
}
