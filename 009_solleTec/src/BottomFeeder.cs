/*
 * Keeps this mod's own defs, and every def held in a static field of KUKKOLO_DefOf, out of the
 * removed-def list of another mod that is found by package id, while that mod's settings window
 * can still show and edit them. Prefixes stop that mod's RemoveDef from removing such defs, and a
 * postfix on its Setup moves their entries out of its actualRemovedDefs set into this mod's stored
 * settings defs. When its settings dialog opens, the stored entries are merged back into that set
 * so its list shows them. When the dialog closes, they are split out again and that mod's settings
 * are rewritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using HarmonyLib;
using Verse;
using System.Reflection;

namespace solleTec
{
    [StaticConstructorOnStartup]
    public static class BottomFeeder
    {
        /// <summary>
        /// Set only around the RemoveActualRemovedDefs call made from PreClose_Prefix; while it is
        /// true, that method also prunes and writes this mod's stored entries.
        /// </summary>
        internal static bool preClose = false;
        private static readonly Type patchType;
        /// <summary>
        /// Filled once at startup; entries are compared by defName, not by reference.
        /// </summary>
        private static List<Def> defOfs = new List<Def>();
        /// <summary>
        /// Bound to the other mod's instance WriteSettings. It stays null if the method or the mod
        /// handle is not found, and then RemoveActualRemovedDefs and PreOpen_Prefix2 do nothing.
        /// </summary>
        private static Action ActionWriteSettings;
        /// <summary>
        /// Static ProcessList of the other mod's utility class, called after the removed-def set
        /// has been rewritten so that the set is processed again.
        /// </summary>
        private static Action ActionProcessList;

        static BottomFeeder()
        {
            patchType = typeof(BottomFeeder);
            // All patches and delegate lookups below run only when a mod with either package id
            // prefix is loaded; otherwise nothing is patched and every field keeps its default.
            if (LoadedModManager.RunningModsListForReading.Any(x => x.PackageId.StartsWith("Owlchemist.CherryPicker".ToLower()) || x.PackageId.StartsWith("owlchemist.cherrypicker.tmpfix".ToLower())))
            {
                Harmony h = new Harmony("solleTec.BottomFeeder.HarmonyPatch");

                // Registered at the highest priority so the skip decision in RemoveDef_Prefix
                // comes ahead of other prefixes on RemoveDef.
                h.Patch(AccessTools.Method(AccessTools.TypeByName("CherryPicker.CherryPickerUtility"), "RemoveDef"),
                    prefix: new HarmonyMethod(AccessTools.Method(patchType, nameof(BottomFeeder.RemoveDef_Prefix)), int.MaxValue));
                
                // Registered at the lowest priority so the removed-def set is split only after
                // other postfixes on Setup have run.
                h.Patch(AccessTools.Method(AccessTools.TypeByName("CherryPicker.CherryPickerUtility"), "Setup"),
                    postfix: new HarmonyMethod(AccessTools.Method(patchType, nameof(BottomFeeder.RemoveActualRemovedDefs)), int.MinValue));
                
                
                h.Patch(AccessTools.Method(typeof(Window), nameof(Window.PreOpen)),
                    prefix: new HarmonyMethod(AccessTools.Method(patchType, nameof(PreOpen_Prefix)), int.MaxValue));
                
                h.Patch(AccessTools.Method(typeof(Window), nameof(Window.PostOpen)),
                    postfix: new HarmonyMethod(AccessTools.Method(patchType, nameof(PostOpen_Postfix)), int.MinValue));

                // The prefix on PreClose splits the stored entries out before the settings dialog
                // finishes closing.
                h.Patch(AccessTools.Method(typeof(Dialog_ModSettings), nameof(Dialog_ModSettings.PreClose)),
                    prefix: new HarmonyMethod(AccessTools.Method(patchType, nameof(PreClose_Prefix)), int.MaxValue));
                
                // This is a second prefix on Window.PreOpen. It acts only on Dialog_ModSettings
                // and merges the stored entries back before that window opens.
                h.Patch(AccessTools.Method(typeof(Window), "PreOpen"),
                    prefix: new HarmonyMethod(AccessTools.Method(patchType, nameof(PreOpen_Prefix2)), int.MaxValue));

                defOfs = GetStaticDefsFromClass(typeof(KUKKOLO_DefOf));


                MethodInfo mWriteSettings = AccessTools.Method(AccessTools.TypeByName("Mod_CherryPicker"), "WriteSettings");
                Mod mPicker = null;
                // The exact package id is checked first; the handle with the fix id is used only
                // when the exact id is not loaded.
                if (LoadedModManager.RunningModsListForReading.Any(x => x.PackageId.ToLower() == "Owlchemist.CherryPicker".ToLower()))
                {
                    mPicker = LoadedModManager.ModHandles.Where(x => x?.Content?.PackageId.ToLower() == "Owlchemist.CherryPicker".ToLower()).FirstOrDefault();
                }
                else if (LoadedModManager.RunningModsListForReading.Any(x => x.PackageId.StartsWith("owlchemist.cherrypicker.tmpfix".ToLower())))
                {
                    mPicker = LoadedModManager.ModHandles.Where(x => x?.Content?.PackageId.ToLower() == "owlchemist.cherrypicker.tmpfix".ToLower()).FirstOrDefault();
                }
                if(mWriteSettings != null && mPicker != null)
                {
                    // Bound as an instance delegate, so later calls need no reference to the mod
                    // object.
                    ActionWriteSettings = AccessTools.MethodDelegate<Action>(mWriteSettings, mPicker);
                }

                MethodInfo mProcessList = AccessTools.Method(AccessTools.TypeByName("CherryPickerUtility"), "ProcessList");
                if(mProcessList != null)
                {
                    ActionProcessList = AccessTools.MethodDelegate<Action>(mProcessList);
                }

            }
        }

        /// <summary>
        /// Collects the non-null values of every static field, public or not, whose type is Def or
        /// a subclass of it; fields that are still unassigned are skipped.
        /// </summary>
        private static List<Def> GetStaticDefsFromClass(Type classType)
        {
            var fields = classType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => typeof(Def).IsAssignableFrom(f.FieldType));

            var defs = new List<Def>();
            foreach (var field in fields)
            {
                if (field.GetValue(null) is Def def)
                {
                    defs.Add(def);
                }
            }
            return defs;
        }

        /// <summary>
        /// Returning false skips the other mod's RemoveDef. A def is protected when its content
        /// pack's package id equals, ignoring case, the id of the mod held in this mod's settings,
        /// or when its defName matches one collected from KUKKOLO_DefOf. Every other def goes on to
        /// the original.
        /// </summary>
        private static bool RemoveDef_Prefix(Def def)
        {
            if (def?.modContentPack?.PackageId.ToLower() == ModOption.GetSettings()?.Mod?.Content?.PackageId?.ToLower())
            {
                return false;
            }
            if (defOfs != null && defOfs.Any(x => x?.defName == def.defName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits the other mod's actualRemovedDefs set using the same protection test as
        /// RemoveDef_Prefix. Example: a set holding ThingDef/A from this mod and ThingDef/B from
        /// elsewhere leaves only ThingDef/B in the set, adds ThingDef/A to the stored defs, and
        /// calls WriteSettings.
        /// </summary>
        internal static void RemoveActualRemovedDefs()
        {
            FieldInfo savedRemovedDefs = AccessTools.Field(AccessTools.TypeByName("CherryPicker.CherryPickerUtility"), "actualRemovedDefs");

            if (savedRemovedDefs != null && ActionWriteSettings != null)
            {
                // Entries that are not strings are ignored, and they are dropped if the set is
                // rewritten below.
                var removedEntries = savedRemovedDefs.GetValue(null) as IEnumerable<object>;

                if (removedEntries != null && ModOption.GetSettings() != null)
                {
                    var keptEntries = new HashSet<string>();

                    var allEntries = new HashSet<string>();

                    if (ModOption.GetSettings().defs == null)
                    {
                        ModOption.GetSettings().defs = new HashSet<string>();
                    }

                    foreach (var item in removedEntries)
                    {
                        if (item is string entry)
                        {
                            // An entry is read as a type name before the first slash and a def
                            // name after the last slash; for example, "A/B/C" gives type A and def
                            // C, and the middle part is ignored.
                            int lastSlash = entry.LastIndexOf('/');

                            string defName = entry.Substring(lastSlash + 1);

                            int firstSlash = entry.IndexOf('/');
                            
                            // An unresolved type or def gives null, and such an entry stays in the
                            // other mod's set.
                            Def def = GenDefDatabase.GetDefSilentFail(AccessTools.TypeByName(entry.Substring(0, firstSlash)), defName);

                            allEntries.Add(entry);

                            // An entry is kept unless its def resolves and passes the protection
                            // test. Protected entries are only ever added to the stored defs here,
                            // never removed from them.
                            if (def == null || !(def.modContentPack?.PackageId.ToLower() == ModOption.GetSettings()?.Mod?.Content?.PackageId?.ToLower() || (defOfs != null && defOfs.Any(x => x?.defName == def.defName))))
                            {
                                keptEntries.Add(entry);
                            }
                            else
                            {
                                ModOption.GetSettings().defs.Add(entry);
                            }
                        }
                    }

                    // Only on dialog close: stored entries that are no longer in the other mod's
                    // set, such as ones restored in its settings window, are dropped before this
                    // mod's settings are written.
                    if (preClose)
                    {
                        ModOption.GetSettings().defs.IntersectWith(allEntries);
                        ModOption.GetSettings().Write();
                    }


                    // The set and the other mod's settings are rewritten only when at least one
                    // entry was moved out; otherwise they are left as they are.
                    if (allEntries.Count() != keptEntries.Count())
                    {
                        // The field is replaced by a new HashSet<string> that holds only the kept
                        // entries.
                        savedRemovedDefs.SetValue(null, keptEntries);
                        ActionWriteSettings?.Invoke();
                    }
               }
            }
        }
        
        /// <summary>
        /// Runs before every window opens. Only a message box whose text equals the translated
        /// restart-required key has its appear, close and ambient sounds cleared, and only while
        /// stored entries exist.
        /// </summary>
        private static void PreOpen_Prefix(Window __instance)
        {
            try
            {
                if (ModOption.GetSettings()?.defs?.Any() == true)
                {
                    if (__instance is Dialog_MessageBox d1)
                    {
                        if (d1?.text == "CherryPicker.RestartRequired".Translate())
                        {
                            d1.soundAppear = null;
                            d1.soundClose = null;
                            d1.soundAmbient = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(" threw exception in Patch_Window.PreOpen_Prefix " + e.ToString());
            }
        }
        
        /// <summary>
        /// Counterpart of PreOpen_Prefix: the same message box is closed right after it opens, and
        /// the false argument suppresses its close sound.
        /// </summary>
        private static void PostOpen_Postfix(Window __instance)
        {
            if (ModOption.GetSettings()?.defs?.Any() == true)
            {
                if (__instance is Dialog_MessageBox d1)
                {
                    if (d1?.text == "CherryPicker.RestartRequired".Translate())
                    {
                        d1.Close(false);
                    }
                }
            }
        }

        /// <summary>
        /// ___mod is the dialog's private mod field, which Harmony injects. The flag is set around
        /// the call so that RemoveActualRemovedDefs also prunes and writes the stored entries.
        /// </summary>
        private static void PreClose_Prefix(Mod ___mod)
        {
            try
            {
                // The package id is compared, as it is, with the lowercase forms of both ids.
                if (___mod?.Content?.PackageId == "Owlchemist.CherryPicker".ToLower() || ___mod?.Content?.PackageId == "owlchemist.cherrypicker.tmpfix".ToLower())
                {
                    preClose = true;
                    RemoveActualRemovedDefs();
                    preClose = false;
                }
            }
            catch (Exception e)
            {
                Log.Warning(" threw exception in Patch_Dialog_Options.PreClose_Prefix " + e.ToString());
            }
        }
   
        /// <summary>
        /// When the other mod's settings dialog opens and stored entries exist, this writes the
        /// union of the stored entries and the set's current string entries back into
        /// actualRemovedDefs, then runs ProcessList so the window lists protected defs as removed.
        /// For example, stored {X} and a set of {Y} give {X, Y}. PreClose_Prefix later moves the
        /// protected entries back out.
        /// </summary>
        private static void PreOpen_Prefix2(Window __instance)
        {
            try
            {
                if (__instance is Dialog_ModSettings d)
                {
                    if (ModOption.GetSettings()?.defs?.Any() == true)
                    {

                        FieldInfo modField = AccessTools.Field(typeof(Dialog_ModSettings), "mod");

                        if (modField != null)
                        {
                            Mod mod = modField.GetValue(d) as Mod;
                            if (mod?.Content?.PackageId == "Owlchemist.CherryPicker".ToLower() || mod?.Content?.PackageId == "owlchemist.cherrypicker.tmpfix".ToLower())
                            {

                                FieldInfo savedRemovedDefs = AccessTools.Field(AccessTools.TypeByName("CherryPicker.CherryPickerUtility"), "actualRemovedDefs");

                                // This needs the WriteSettings delegate too, the same condition
                                // RemoveActualRemovedDefs uses to split and save the set again.
                                if (savedRemovedDefs != null && ActionWriteSettings != null)
                                {
                                    var removedEntries = savedRemovedDefs.GetValue(null) as IEnumerable<object>;

                                    if (removedEntries != null && ModOption.GetSettings() != null)
                                    {
                                        if (ModOption.GetSettings().defs == null)
                                        {
                                            ModOption.GetSettings().defs = new HashSet<string>();
                                        }

                                        var mergedEntries = new HashSet<string>();
                                        mergedEntries.AddRange(ModOption.GetSettings().defs);
                                        foreach (var item in removedEntries)
                                        {
                                            if (item is string entry)
                                            {
                                                mergedEntries.Add(entry);
                                            }
                                        }

                                        // After this the set holds only strings, because
                                        // non-string entries are not carried over.
                                        savedRemovedDefs.SetValue(null, mergedEntries);
                                        
                                        ActionProcessList?.Invoke();
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(" threw exception in Patch_Window.PreOpen_Prefix2 " + e.ToString());
            }
        }
    }
}
