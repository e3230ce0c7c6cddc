/*
 * Options for the heart arrest lock comp: which lock mode it runs in and how many ticks pass
 * between heart checks. The defaults are traumatic-heart mode, checked every 60 ticks.
 */
using Verse;

namespace MIFB.Health
{
    public sealed class HediffCompProperties_HeartArrestLock : HediffCompProperties
    {
        public HeartArrestLockMode mode = HeartArrestLockMode.TraumaticHeart;
        public int tickInterval = 60;

        public HediffCompProperties_HeartArrestLock()
        {
            compClass = typeof(HediffComp_HeartArrestLock);
        }
    }
}
