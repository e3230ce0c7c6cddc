/*
 * Holds effecter defs, bound by field name, that the piano and roulette job drivers attach to
 * their play toils.
 */
using RimWorld;
using Verse;

namespace ZaltaBex
{
	[DefOf]
	public static class EffecterDefOf
	{
		public static EffecterDef Joy_HoldChips;
		public static EffecterDef Joy_PlayPiano;

		static EffecterDefOf()
		{
			DefOfHelper.EnsureInitializedInCtor(typeof (EffecterDefOf));
		}
	}
}
