/*
 * Holds the dart mote and the two radio defs, bound by field name. Inside this namespace the name
 * shadows RimWorld's ThingDefOf.
 */
using RimWorld;
using Verse;

namespace ZaltaBex
{
	[DefOf]
	public static class ThingDefOf
	{
		public static ThingDef Mote_FlyingDart;
		public static ThingDef Radio_Industrial;
		public static ThingDef Radio_Spacer;

		static ThingDefOf()
		{
			DefOfHelper.EnsureInitializedInCtor(typeof (ThingDefOf));
		}
	}
}
