/*
 * Bundles float, int, bool and Vector2 settings into one struct. Because it is a value type, each
 * assignment or by-value pass copies every field, so editing a copy leaves the source untouched,
 * and an unset instance holds zeros, false and Vector2.zero.
 */
using RimWorld;
using Verse;
using UnityEngine;

namespace Blues
{
    public struct ForgedFleckPayload
    {
        public float angler;
        public float recoilChance;
        public float burner;
        public int collision;
        public bool jitterCurve;
        public Vector2 ellipseCenter;
        public bool orbitCenter;

        public float randomPhase;
        public bool orbitRing;
        public float orbitRadiusMin;
        public float orbitRadiusMax;
        public float orbitOmegaDeg;
        public float orbitRadiusDrift;
        public float orbitDriftSpeed;
        public float orbitRadialRate;
        public float orbitRadiusBias;
        public int hasLight;
        public Vector2 sunDir;
    }
}
