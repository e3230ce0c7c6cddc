/*
 * Reloads SingleTakeDef and BlastMatchDef at runtime from the XML of the running mod whose package
 * id is blues.forge and of every mod that lists it as a dependency. It also updates or adds
 * ColorDefs found in those files. The steps must stay in this order: register nodes for
 * inheritance, resolve inheritance, convert the non-abstract nodes, resolve cross-references, then
 * call ResolveReferences. After that it rebuilds BlastCache, points every effect link at its
 * reloaded def, and restarts active emitters when a game is running.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Verse;
using RimWorld;

namespace Blues {
    public static class DefReloader {
        public static void ReloadBlastDefs() {
            string theForge = "blues.forge";
            var relevantMods = new List<ModContentPack>();
            foreach (ModContentPack mod in LoadedModManager.RunningModsListForReading) {
                // Package ids are compared ignoring case, so "Blues.Forge" also counts as a match.
                if (mod.PackageId.Equals(theForge, System.StringComparison.OrdinalIgnoreCase)) {
                    relevantMods.Add(mod);
                }
                // Otherwise, check if this mod declares theForge as a dependency
                else if (mod.ModMetaData?.Dependencies != null) {
                    if (mod.ModMetaData.Dependencies.Any(dep => dep.packageId.Equals(theForge, System.StringComparison.OrdinalIgnoreCase))) {
                        relevantMods.Add(mod);
                    }
                }
            }
            // Both databases are emptied before anything is re-added, so reloaded defs cannot
            // collide with the old ones. Links keep their old instances until the update loop
            // further down.
            DefDatabase<SingleTakeDef>.Clear();
            DefDatabase<BlastMatchDef>.Clear();
            int singleTakeCount = 0;
            int blastMatchCount = 0;
            var defsToReload = new List<System.Tuple<XmlNode, ModContentPack>>();
            // Both loaders start empty, so only the nodes registered below take part in
            // inheritance and cross-reference resolution.
            XmlInheritance.Clear();
            DirectXmlCrossRefLoader.Clear();
            foreach (var pack in relevantMods) {
                // Each load folder's Defs directory is searched recursively for .xml files, and a
                // folder without one is skipped.
                foreach (string path in pack.foldersToLoadDescendingOrder) {
                    string defsPath = Path.Combine(path, "Defs");
                    if (!Directory.Exists(defsPath)) continue;
                    foreach (string xmlFile in Directory.GetFiles(defsPath, "*.xml", SearchOption.AllDirectories)) {
                        try {
                            XmlDocument doc = new XmlDocument();
                            // With no resolver, external DTDs and entities in the file are not
                            // fetched while loading.
                            doc.XmlResolver = null;
                            doc.Load(xmlFile);
                            foreach (XmlNode node in doc.DocumentElement.ChildNodes) {
                                if (node.NodeType != XmlNodeType.Element) continue;
                                // Both plain and namespace-qualified element names are accepted,
                                // but ColorDef only in its plain form.
                                if (node.Name == "SingleTakeDef" || node.Name == "Blues.SingleTakeDef" || node.Name == "BlastMatchDef" || node.Name == "Blues.BlastMatchDef" || node.Name == "ColorDef") {
                                    // Nodes must be registered before Resolve, so that parents
                                    // defined in any scanned file can be found.
                                    XmlInheritance.TryRegister(node, pack);
                                    defsToReload.Add(new System.Tuple<XmlNode, ModContentPack>(node, pack));
                                }
                            }
                        }
                        catch (System.Exception ex) {
                            Log.Error("[Forge] Failed to read XML file " + xmlFile + ": " + ex.Message);
                        }
                    }
                }
            }
            XmlInheritance.Resolve();
            foreach (var tuple in defsToReload) {
                XmlNode node = tuple.Item1;
                ModContentPack pack = tuple.Item2;
                // Abstract="true" nodes (in any case) only serve as inheritance parents and never
                // become defs.
                XmlAttribute abstractAttr = node.Attributes?["Abstract"];
                if (abstractAttr != null && abstractAttr.Value.Equals("true", System.StringComparison.OrdinalIgnoreCase))
                    continue;
                try {
                    // Contains matches both the plain and the qualified name from the filter
                    // above.
                    if (node.Name.Contains("SingleTakeDef")) {
                        SingleTakeDef def = DirectXmlToObject.ObjectFromXml<SingleTakeDef>(node, true);
                        def.modContentPack = pack;
                        DefDatabase<SingleTakeDef>.Add(def);
                        singleTakeCount++;
                    }
                    else if (node.Name.Contains("BlastMatchDef")) {
                        BlastMatchDef def = DirectXmlToObject.ObjectFromXml<BlastMatchDef>(node, true);
                        def.modContentPack = pack;
                        DefDatabase<BlastMatchDef>.Add(def);
                        blastMatchCount++;
                    }
                    else if (node.Name == "ColorDef") {
                        ColorDef colorDef = DirectXmlToObject.ObjectFromXml<ColorDef>(node, true);
                        // An existing ColorDef is changed in place, and only its color is taken,
                        // so anything already holding that instance sees the new color. Unknown
                        // names are added as new defs.
                        ColorDef existing = DefDatabase<ColorDef>.GetNamedSilentFail(colorDef.defName);
                        if (existing != null) {
                            existing.color = colorDef.color;
                        }
                        else {
                            colorDef.modContentPack = pack;
                            DefDatabase<ColorDef>.Add(colorDef);
                        }
                    }
                }
                catch (System.Exception ex) {
                    Log.Error("[Forge] Failed to convert node " + node.Name + ": " + ex.Message);
                }
            }
            // This runs only after every reloaded def is in its database, so references between
            // the new defs can resolve. Failures are logged rather than thrown.
            DirectXmlCrossRefLoader.ResolveAllWantedCrossReferences(FailMode.LogErrors);
            XmlInheritance.Clear();
            foreach (SingleTakeDef def in DefDatabase<SingleTakeDef>.AllDefsListForReading) {
                def.ResolveReferences();
            }
            foreach (BlastMatchDef def in DefDatabase<BlastMatchDef>.AllDefsListForReading) {
                def.ResolveReferences();
            }
            // Caches are rebuilt only after the new defs are resolved, so the tables hold the
            // reloaded effect lists.
            BlastCache.BuildThingDefCache();
            BlastCache.RebuildCache();
            // Each link that names a def gets the new instance with the same defName. A name that
            // no longer exists is warned about, and that link keeps its old def.
            foreach (var link in BlastCache.effectLinks) {
                if (!string.IsNullOrEmpty(link.LinkedDefName)) {
                    var newDef = DefDatabase<SingleTakeDef>.GetNamedSilentFail(link.LinkedDefName);
                    if (newDef != null) {
                        link.UpdateEffectDef(newDef);
                    }
                    else {
                        Log.Warning("[Forge] Failed to find reloaded def for " + link.LinkedDefName);
                    }
                }
            }
            if (Current.ProgramState == ProgramState.Playing) {
                // The loop runs over a snapshot, so it does not rely on ActiveEmitters staying
                // unchanged while runners restart.
                foreach (var emitter in CompForgedEmitter.ActiveEmitters.ToList()) {
                    emitter.RestartRunner();
                }
            }
            foreach (var link in BlastCache.effectLinks) {
                if (!string.IsNullOrEmpty(link.LinkedDefName)) {
                    // This second pass assigns the lookup result only when it is found.
                    var reloadedDef = DefDatabase<SingleTakeDef>.GetNamedSilentFail(link.LinkedDefName);
                    if (reloadedDef != null) {
                        link.UpdateEffectDef(reloadedDef);
                    }
                }
            }
            // The summary counts only SingleTakeDefs, but it names every matched mod.
            string names = string.Join(", ", relevantMods.Select(mod => mod.Name));
            Log.Message("[Forge] Reloaded " + singleTakeCount + " effects from " + relevantMods.Count + " mods: " + names + ".");
        }
    }
}
