// Stand-in for the def remover mod's CherryPickerUtility: removes the defs the player picked and keeps their "Type/defName" keys.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace CherryPicker
{
    public static class CherryPickerUtility
    {
        /// <summary>The "Type/defName" keys of the defs removed so far.</summary>
        public static HashSet<string> actualRemovedDefs = new HashSet<string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveDef(Def def)
        {
            actualRemovedDefs.Add(def.GetType().Name + "/" + def.defName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Setup() { }

        public static void ProcessList() { }
    }
}
