// Stand-in for the host game's fire overlays drawn on burning buildings (CompProperties_FireOverlay, CompProperties_DarklightOverlay, CompFireOverlay).
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class CompProperties_FireOverlay : CompProperties
    {
        public float fireSize = 1f;
        public Vector3 offset;
        public Vector3? offsetNorth;
        public Vector3? offsetEast;
        public Vector3? offsetSouth;
        public Vector3? offsetWest;
        public CompProperties_FireOverlay() { compClass = typeof(CompFireOverlay); }
    }

    public partial class CompProperties_DarklightOverlay : CompProperties_FireOverlay { }

    public partial class CompFireOverlay : ThingComp { }
}
