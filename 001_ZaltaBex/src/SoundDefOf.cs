/*
 * Holds the arcade and computer sound defs, bound by field name. Inside this namespace the class
 * name shadows RimWorld's own SoundDefOf, so the punch sounds are written with the RimWorld
 * prefix.
 */
using RimWorld;
using Verse;

namespace ZaltaBex
{
	[DefOf]
	public static class SoundDefOf
	{
		public static SoundDef Arcade_SFXFour;
		public static SoundDef Arcade_SFXOne;
		public static SoundDef Arcade_SFXThree;
		public static SoundDef Arcade_SFXTwo;
		public static SoundDef Computer_SFXOne;
		public static SoundDef Computer_SFXTwo;

		static SoundDefOf()
		{
			DefOfHelper.EnsureInitializedInCtor(typeof (SoundDefOf));
		}
	}
}
