// Stand-in for the host game's HediffCompProperties_Disappears: how long a hediff lasts.
namespace Verse
{
    public partial class HediffCompProperties_Disappears : HediffCompProperties
    {
        public IntRange disappearsAfterTicks;
    }
}
