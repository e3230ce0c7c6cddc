// Stand-in for the host game's mod list (ModLister, ModMetaData): the active packs and outside stand-ins by package id.
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class ModMetaData
    {
        public string PackageId;
        public string Name;
        public ModMetaData(string packageId, string name) { PackageId = packageId; Name = name; }
        public List<ModDependency> Dependencies = new List<ModDependency>();
    }

    public partial class ModDependency
    {
        public string packageId;
    }

    public static partial class ModLister
    {
        public static ModMetaData GetActiveModWithIdentifier(string identifier, bool ignorePostfix = false)
        {
            if (!ModsConfig.IsActive(identifier)) return null;
            ModContentPack pack = LoadedModManager.RunningMods.FirstOrDefault(p => string.Equals(p.PackageId, identifier, System.StringComparison.OrdinalIgnoreCase));
            // Builds a new ModMetaData on each call and ignores ignorePostfix, unlike the game,
            // which returns the stored metadata of the active mod.
            return new ModMetaData(pack?.PackageId ?? identifier.ToLowerInvariant(), pack?.Name ?? identifier);
        }
    }
}
