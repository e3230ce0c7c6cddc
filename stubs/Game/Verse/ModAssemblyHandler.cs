// Stand-in for the host game's ModAssemblyHandler: the assemblies a mod pack loaded.
using System.Collections.Generic;
using System.Reflection;

namespace Verse
{
    public partial class ModAssemblyHandler
    {
        public List<Assembly> loadedAssemblies = new List<Assembly>();
    }
}
