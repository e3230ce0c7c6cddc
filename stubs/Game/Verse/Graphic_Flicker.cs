// Stand-in for the host game's flickering graphic (Graphic_Flicker) that draws fires: each draw puts one mesh on screen.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Verse
{
    public partial class Graphic_Flicker
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
        {
            Graphics.DrawMesh(new Mesh(), loc, Quaternion.identity, null, 0);
        }
    }
}
