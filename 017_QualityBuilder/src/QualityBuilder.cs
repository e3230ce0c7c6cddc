/*
 * When a deconstruct job finishes removing a thing, this queues a rebuild of that thing. It only
 * acts when the thing's quality-builder comp is marked skilled and has not yet reached its desired
 * minimum quality. The rebuild is a player-faction blueprint with the same def, stuff, cell and
 * rotation, and it gets the old comp's desired quality, skilled flag and style. At startup, a
 * static constructor logs the deconstruct job's driver class.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Noise;

namespace QualityBuilder {
	// Simple instrumentation for debugging.
	[StaticConstructorOnStartup]
	public static class QualityBuilder_StartupLogger {
		static QualityBuilder_StartupLogger() {
			if (JobDefOf.Deconstruct != null)
				Log.Message("QualityBuilder: JobDefOf.Deconstruct driverClass = " + (JobDefOf.Deconstruct.driverClass?.Name ?? "null"));
			else
				Log.Message("QualityBuilder: JobDefOf.Deconstruct is null");
		}
	}

	[HarmonyPatch(typeof(JobDriver_Deconstruct), "FinishedRemoving")]
	public static class _JobDriver_Deconstruct_FinishedRemoving {
		public static void Postfix(JobDriver_Deconstruct __instance) {
			var target = __instance.job.targetA;
			var targ = target.Thing;
			if (targ == null) return;
			CompQualityBuilder cqb = QualityBuilder.getCompQualityBuilder(targ);
			// Items with no comp, no skilled flag or an already reached target are left removed
			// and not queued again.
			if(cqb is null || !cqb.isSkilled || cqb.isDesiredMinQualityReached) {
				return;
			}
			// Style and placement come from the removed thing, so the blueprint matches it.
			var sourcePrecept = targ.StyleSourcePrecept;
			var styleDef = targ.StyleDef;
			IntVec3 cell = target.Cell; 
			Rot4 rot = targ.Rotation;
			ThingDef stuff = targ.Stuff;
			ThingDef def = targ.def;
			Thing bp = GenConstruct.PlaceBlueprintForBuild(def, cell, __instance.pawn.Map, rot, Faction.OfPlayer, stuff, null, null, true);
			// copy skill to build setting
			CompQualityBuilder cqbNew = QualityBuilder.getCompQualityBuilder(bp);
			if(cqbNew == null) {
				Log.Error("New BP has no compQualityBuilder");
				return;
			}
			cqbNew.desiredMinQuality = cqb.desiredMinQuality;
			QualityBuilder.setSkilled(bp, cqb.desiredMinQuality, cqb.isSkilled);
			// e.g. interior of dryad lounge
			if (bp != null) {
				var styleable = bp.GetComp<CompStyleable>();
				// A styleable comp takes the style directly; otherwise the style is set on the
				// blueprint and passed to InheritStyle.
				if (styleable != null) {
					if (sourcePrecept != null) {
						styleable.SourcePrecept = sourcePrecept;
					}
					if (styleDef != null) {
						styleable.styleDef = styleDef;
					}
				}
				else {
					if (sourcePrecept != null) {
						bp.StyleSourcePrecept = sourcePrecept;
					}
					if (styleDef != null) {
						bp.StyleDef = styleDef;
					}
					bp.InheritStyle(sourcePrecept, styleDef);
				}
			}
		}
	}
}
