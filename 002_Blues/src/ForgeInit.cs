/*
 * Runs once at startup, after defs are loaded, because of StaticConstructorOnStartup. It applies
 * settings to the fire def and can swap vanilla fire-overlay comps for forged emitters or add a
 * wild overlay comp. It patches the vanilla explosion start, and the Combat Extended one when that
 * method exists, with the same postfix. PatchAll then applies the attribute-based patches. The
 * BlastCache scans run after the comp swaps, so they see the final comp lists, and humidifier
 * visibility is applied last.
 */
using HarmonyLib;
using LudeonTK;
using System;
using System.Linq;
using System.Reflection;
using RimWorld;
using Verse;

namespace Blues {

    [StaticConstructorOnStartup]
    public static class ForgeInit {

        private static MethodInfo resolver;
        static ForgeInit() {
            Harmony patchbank = new Harmony("blues.forge");
            if (ForgeDefs.Fire != null) {
                // The fire's selectable flag follows the fireDebug setting.
                ForgeDefs.Fire.selectable = BlastSet.fireDebug;
                if (BlastSet.doTame) {
                    SwapFireOverlays();
                }
            }
            
            if (BlastSet.doWild && ForgeDefs.Flamme != null) {
                InjectForgedFireOverlay();
            }

            // Looked up once by reflection and kept for UpdateHumidifierVisibility. If the method
            // is not found it stays null, and that call is then skipped.
            resolver = AccessTools.Method(typeof(DesignationCategoryDef), "ResolveDesignators");
            HarmonyMethod postfix = new HarmonyMethod(typeof(Patch_Explosion_AddCustomVFX), "Postfix");
            var vanillaExplosionMethod = AccessTools.Method(typeof(Explosion), "StartExplosion");
            if (vanillaExplosionMethod != null)
                patchbank.Patch(vanillaExplosionMethod, postfix: postfix);
            // The method is resolved by "Type:Method" name and is null when Combat Extended is not
            // loaded, so the patch and its log message are skipped.
            var ceExplosionMethod = AccessTools.Method("CombatExtended.ExplosionCE:StartExplosionCE");
            if (ceExplosionMethod != null) {
                patchbank.Patch(ceExplosionMethod, postfix: postfix);
                Log.Message("[Forge] applied explosion patch for Combat Extended.");
            }
            
            patchbank.PatchAll();
            BlastCache.BuildThingDefCache();
            BlastCache.RebuildCache();
            UpdateHumidifierVisibility();
        }
        
        /// <summary>
        /// Adds the humidifier to, or removes it from, the Misc build category. It then dirties the
        /// category and re-runs its designator resolution so the category reflects the change. It
        /// does nothing if either def is missing.
        /// </summary>
        public static void UpdateHumidifierVisibility() {
            if (ForgeDefs.BluesHumidifier == null || ForgeDefs.Misc == null) return;
            if (BlastSet.humidifier) {
                ForgeDefs.BluesHumidifier.designationCategory = ForgeDefs.Misc;
            } else {
                ForgeDefs.BluesHumidifier.designationCategory = null;
            }
            ForgeDefs.Misc.DirtyCache();
            resolver?.Invoke(ForgeDefs.Misc, null);
        }

        /// <summary>
        /// Debug action that ends the BluesTintedSky condition on the current map, if one is
        /// active, and reports the result.
        /// </summary>
        [DebugAction("Blast Forge", "Clear Mod Sky Tints", actionType = DebugActionType.Action)]
        public static void ClearAllSkyTints() {
            Map map = Find.CurrentMap;
            if (map == null) return;
            var condition = map.gameConditionManager.GetActiveCondition(ForgeDefs.BluesTintedSky);
            if (condition != null) {
                condition.End();
                Messages.Message("Cleared active sky tints.", MessageTypeDefOf.TaskCompletion, false);
            } else {
                Messages.Message("No active sky tints found on this map.", MessageTypeDefOf.RejectInput, false);
            }
        }

        /// <summary>
        /// Adds one CompProperties_ForgedFireOverlay to the fire def. Its effectDef must be set
        /// before ResolveReferences, which receives the fire def as parent.
        /// </summary>
        private static void InjectForgedFireOverlay() {
            ThingDef fireDef = ForgeDefs.Fire;
            if (fireDef.comps == null)
                fireDef.comps = new System.Collections.Generic.List<CompProperties>();

            // Prevent duplicate injection if reloading
            if (fireDef.comps.Any(c => c is CompProperties_ForgedFireOverlay))
                return;

            CompProperties_ForgedFireOverlay wildOverlayComp = new CompProperties_ForgedFireOverlay();
            fireDef.comps.Add(wildOverlayComp);

            wildOverlayComp.effectDef = ForgeDefs.FlammeWild;
            wildOverlayComp.ResolveReferences(fireDef);
        }

        /// <summary>
        /// Replaces, at the same index, each comp whose exact type is CompProperties_FireOverlay or
        /// CompProperties_DarklightOverlay. Comp order is kept, and subclasses of either type are
        /// left alone.
        /// </summary>
        private static void SwapFireOverlays() {
            int swapCount = 0;

            foreach (ThingDef thingDef in DefDatabase<ThingDef>.AllDefsListForReading) {
                if (thingDef.comps.NullOrEmpty()) continue;

                for (int i = 0; i < thingDef.comps.Count; i++) {
                    System.Type currentCompType = thingDef.comps[i].GetType();

                    bool isFireOverlay = (currentCompType == typeof(CompProperties_FireOverlay));
                    bool isDarklightOverlay = (currentCompType == typeof(CompProperties_DarklightOverlay));

                    if (!isFireOverlay && !isDarklightOverlay) continue;

                    // The cast also works for the darklight type, which derives from
                    // CompProperties_FireOverlay.
                    CompProperties_FireOverlay oldProps = (CompProperties_FireOverlay)thingDef.comps[i];

                    // Size and every offset are copied, rotation with the parent is turned off,
                    // and darklight overlays get the DarkFlamme effect while the others get
                    // Flamme.
                    CompProperties_ForgedFireEmitter forgedProps = new CompProperties_ForgedFireEmitter {
                        fireSize = oldProps.fireSize,
                        offset = oldProps.offset,
                        offsetNorth = oldProps.offsetNorth,
                        offsetEast = oldProps.offsetEast,
                        offsetSouth = oldProps.offsetSouth,
                        offsetWest = oldProps.offsetWest,
                        rotateWithParent = false,
                        effectDef = isDarklightOverlay ? ForgeDefs.DarkFlamme : ForgeDefs.Flamme
                    };

                    thingDef.comps[i] = forgedProps;
                    // References are resolved against the owning def right away, because the swap
                    // happens after the normal def loading pass.
                    forgedProps.ResolveReferences(thingDef);

                    swapCount++;
                }
            }
        }
    }
}
