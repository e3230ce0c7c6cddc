// Stand-in for the host game's vector helpers (Vector3Utility, GenGeo): flat angles and horizontal lengths, angle 0 = +z, 90 = +x.
using UnityEngine;

namespace Verse
{
    public static partial class Vector3Utility
    {
        public static IntVec3 ToIntVec3(this Vector3 v) => new IntVec3(v);
        public static float AngleFlat(this Vector3 v) => v.x == 0f && v.z == 0f ? 0f : Mathf.Repeat(Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg, 360f);
        public static float MagnitudeHorizontal(this Vector3 v) => Mathf.Sqrt(v.x * v.x + v.z * v.z);
        public static Vector3 ScaledBy(this Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public static partial class GenGeo
    {
        public static float MagnitudeHorizontal(Vector3 v) => v.MagnitudeHorizontal();
    }
}
