/*
 * Ties the properties to the insomnia hediff comp class, which adds no members of its own, so defs
 * that list these properties get that comp.
 */
using RimWorld;
using Verse;

namespace solleTec
{
	[StaticConstructorOnStartup]
	public class KUKKOLO_HediffComp_InsomniaDueToNightmare : HediffComp
	{
	}

	internal class KUKKOLO_HediffCompProperties_InsomniaDueToNightmare : HediffCompProperties
	{
		public KUKKOLO_HediffCompProperties_InsomniaDueToNightmare()
		{
			compClass = typeof(KUKKOLO_HediffComp_InsomniaDueToNightmare);
		}
	}
}
