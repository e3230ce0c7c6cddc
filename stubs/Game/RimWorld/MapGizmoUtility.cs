// Stand-in for the host game's MapGizmoUtility: the map UI's per-frame GUI and update passes.
using System.Runtime.CompilerServices;

namespace RimWorld
{
    public static partial class MapGizmoUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MapUIOnGUI() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MapUIUpdate() { }
    }
}
