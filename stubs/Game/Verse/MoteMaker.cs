// Stand-in for the host game's MoteMaker: makes and spawns a mote.
using UnityEngine;

namespace Verse
{
    public static partial class MoteMaker
    {
        /// <summary>
        /// Unlike RimWorld, this stub ignores scale and exactRot and never sets exactPosition.
        /// </summary>
        public static Mote MakeStaticMote(Vector3 loc, Map map, ThingDef moteDef, float scale = 1f, bool makeOffscreen = false, float exactRot = 0f)
        {
            if (!loc.ToIntVec3().ShouldSpawnMotesAt(map)) return null;
            Mote mote = (Mote)ThingMaker.MakeThing(moteDef);
            GenSpawn.Spawn(mote, loc.ToIntVec3(), map);
            return mote;
        }
        public static void ThrowText(Vector3 loc, Map map, string text, float timeBeforeStartFadeout = -1f) { }
        public static void ThrowText(Vector3 loc, Map map, string text, Color color, float timeBeforeStartFadeout = -1f) { }
    }
}
