/*
 * Holds the learning-boost hediff def, bound by field name, that both computer job drivers apply.
 */
using RimWorld;
using Verse;

namespace ZaltaBex
{
	[DefOf]
	public static class HediffDefOf
	{
		public static HediffDef Computer_LearningBoost;

		static HediffDefOf()
		{
			DefOfHelper.EnsureInitializedInCtor(typeof (HediffDefOf));
		}
	}
}
