/*
 * Runs once at game startup to apply all Harmony patches in this assembly. It then uses reflection
 * to collect data from alien race definitions into LoserCatalog lookup tables, keyed by race
 * defName. Last, it swaps the job driver used by UseVerbOnThing and calls three Tool setup
 * methods. Because these tables are filled here, any code that reads them expects this constructor
 * to have finished.
 */
using Verse;
using HarmonyLib;
using RimWorld;
using System.Linq;
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;

namespace solleTec
{
    [StaticConstructorOnStartup]
    internal class Main
    {
        static Main()
        {
            // Applies every Harmony patch class declared in this assembly under a single Harmony
            // id.
            new Harmony("solleTec.HarmonyPatch").PatchAll(Assembly.GetExecutingAssembly());

            // TypeByName returns null when the alien race framework is not loaded. No def's type
            // then matches, so races becomes an empty list and the loop below does nothing.
            var type_ThingDef_AlienRace = AccessTools.TypeByName("ThingDef_AlienRace");
            // The GetType equality matches only defs whose exact type is ThingDef_AlienRace, not
            // subclasses, and excludes the def named "Human".
            LoserCatalog.races = DefDatabase<ThingDef>.AllDefs.Where(x => x != null && x.GetType() == type_ThingDef_AlienRace && x.defName != "Human").ToList();
            if (LoserCatalog.races != null)
            {
                foreach (var race in LoserCatalog.races)
                {
                    // Resolves the nested AlienSettings type by its full name, so every field
                    // lookup below depends on that exact name.
                    var type_AlienSettings = AccessTools.TypeByName("AlienRace.ThingDef_AlienRace+AlienSettings");
                    var field_ThingDef_AlienRace_alienRace = AccessTools.Field(race.GetType(), "alienRace");
                    var obj_AlienSettings = field_ThingDef_AlienRace_alienRace.GetValue(race);

                    var field_AlienSettings_raceRestriction = AccessTools.Field(type_AlienSettings, "raceRestriction");

                    // Each dictionary is filled only when its settings object is present, so
                    // readers must expect races with no entry.
                    if (type_AlienSettings != null && field_AlienSettings_raceRestriction != null && obj_AlienSettings != null)
                    {
                        var obj_raceRestriction = field_AlienSettings_raceRestriction.GetValue(obj_AlienSettings);

                        if (obj_raceRestriction != null)
                        {
                            var traverseObject_raceRestriction = Traverse.Create(obj_raceRestriction);
                            // Indexer assignment overwrites any earlier value, so each race
                            // defName keeps a single Traverse.
                            LoserCatalog.traverseRaceRestrictionDictionary[race.defName] = traverseObject_raceRestriction;
                        }
                    }

                    var field_AlienSettings_generalSettings = AccessTools.Field(type_AlienSettings, "generalSettings");
                    if (type_AlienSettings != null && field_AlienSettings_generalSettings != null && obj_AlienSettings != null)
                    {
                        var obj_generalSettings = field_AlienSettings_generalSettings.GetValue(obj_AlienSettings);

                        if (obj_generalSettings != null)
                        {
                            var traverseObject_generalSettings = Traverse.Create(obj_generalSettings);
                            LoserCatalog.traverseGeneralSettingsDictionary[race.defName] = traverseObject_generalSettings;

                            if (traverseObject_generalSettings != null)
                            {
                                // The pattern match skips the block when the field is missing or
                                // its value is not an enumerable of reference objects.
                                if (traverseObject_generalSettings.Field("forcedRaceTraitEntries").GetValue() is IEnumerable<object> listForcedRaceTraitEntries)
                                {
                                    foreach (var objEntry in listForcedRaceTraitEntries)
                                    {
                                        if (objEntry != null)
                                        {
                                            AlienTraitEntry alienTraitEntry = new AlienTraitEntry(Traverse.Create(objEntry));
                                            // Creates the list on the first entry for a race and
                                            // appends afterwards, keeping the entries in source
                                            // order.
                                            if (!LoserCatalog.forcedRaceTraitEntriesDictionary.ContainsKey(race.defName))
                                            {
                                                LoserCatalog.forcedRaceTraitEntriesDictionary[race.defName] = new List<AlienTraitEntry>
                                                {
                                                    alienTraitEntry
                                                };
                                            }
                                            else
                                            {
                                                LoserCatalog.forcedRaceTraitEntriesDictionary[race.defName].Add(alienTraitEntry);
                                            }
                                        }
                                    }
                                }

                                if (traverseObject_generalSettings.Field("raceGenes").GetValue() is IEnumerable<object> listRaceGenes)
                                {
                                    foreach (var objEntry in listRaceGenes)
                                    {
                                        if (objEntry != null)
                                        {
                                            AlienGeneEntry alienGeneEntry = new AlienGeneEntry(Traverse.Create(objEntry));
                                            if (!LoserCatalog.raceGenesDictionary.ContainsKey(race.defName))
                                            {
                                                LoserCatalog.raceGenesDictionary[race.defName] = new List<AlienGeneEntry>
                                                {
                                                    alienGeneEntry
                                                };
                                            }
                                            else
                                            {
                                                LoserCatalog.raceGenesDictionary[race.defName].Add(alienGeneEntry);
                                            }
                                        }
                                    }
                                }

                                // The reproduction settings are wrapped in a Traverse only when
                                // present; otherwise the race gets no entry.
                                var objReproduction = traverseObject_generalSettings.Field("reproduction").GetValue();
                                if (objReproduction != null)
                                {
                                    var traverseObject_reproduction = Traverse.Create(objReproduction);
                                    LoserCatalog.traverseReproductionDictionary[race.defName] = traverseObject_reproduction;
                                }
                            }
                        }
                    }
                }
            }

            // Replaces the driver class on the shared JobDef, so every UseVerbOnThing job in the
            // game runs KUKKOLO_JobDriver_CastVerbOnce.
            JobDefOf.UseVerbOnThing.driverClass = typeof(KUKKOLO_JobDriver_CastVerbOnce);

            // These run after the patches and catalog tables above have been set up.
            Tool.InsomniaDueToNightmare();
            Tool.Nightmare();
            Tool.Rancor();
        }
    }
}
