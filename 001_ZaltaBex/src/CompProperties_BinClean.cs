/*
 * These values are set from the def, and the constructor binds them to CompBinClean.
 */
using Verse;

namespace ZaltaBex
{
	public class CompProperties_BinClean : CompProperties
	{
		public float Radius = 0;
		public int TimerInTicks = 0;

		public CompProperties_BinClean()
		{
			compClass = typeof (CompBinClean);
		}
	}
}
