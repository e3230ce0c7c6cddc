using HarmonyLib;
using RimWorld;
using Verse;

namespace QualityBuilder {
	/// <summary>
	/// The mod's entry: applies its Harmony patches at startup and finds the quality-builder setting on a thing.
	/// </summary>
	[StaticConstructorOnStartup]
	public static class QualityBuilder {
		static QualityBuilder() {
			new Harmony("QualityBuilder").PatchAll();
		}

		public static CompQualityBuilder getCompQualityBuilder(Thing thing) {
			return (thing as ThingWithComps)?.GetComp<CompQualityBuilder>();
		}

		public static void setSkilled(Thing thing, QualityCategory desiredMinQuality, bool isSkilled) {
			CompQualityBuilder comp = getCompQualityBuilder(thing);
			if (comp == null) return;
			comp.desiredMinQuality = desiredMinQuality;
			comp.isSkilled = isSkilled;
		}
	}

	/// <summary>
	/// The quality-builder setting of a building or its blueprint: whether a skilled builder is wanted and the lowest quality to keep.
	/// </summary>
	public class CompQualityBuilder : ThingComp {
		public bool isSkilled;
		public QualityCategory desiredMinQuality = QualityCategory.Normal;

		public bool isDesiredMinQualityReached => parent.TryGetQuality(out QualityCategory quality) && quality >= desiredMinQuality;
	}
}
