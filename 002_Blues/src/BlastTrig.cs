using UnityEngine;
using Verse;

namespace Blues
{
    /// <summary>
    /// Lookup tables replacing per-call Mathf.Sin/Cos.
    /// Sin and Cos share one 1024-entry unit-vector table indexed with a masked
    /// power-of-two: the mask collapses to a single AND, no modulo,
    /// no underflow guard.
    /// Resolution is ~0.35 deg/slot (360/1024).
    /// </summary>
    public static class BlastTrig
    {
        public const int SIZE = 1024;
        public const int MASK = SIZE - 1;
        /// <summary>
        /// Example: 90 degrees maps to slot 256 and 180 degrees to slot 512.
        /// </summary>
        private const float DEG_TO_IDX = SIZE / 360f;  // 2.8444... slots per degree
        private const float MAX_WOBBLE_DEG = 2f;

        // Unit vectors at 360 / SIZE (0.3516-degree) resolution, indexed
        // by (int)(deg * DEG_TO_IDX) & MASK. Sin and Cos composed from
        // one table — same memory cost, masking is a single AND.
        public static readonly Vector2[] unitDir = new Vector2[SIZE];

        // Bank of unit vectors at a random ±MAX_WOBBLE_DEG offset, computed
        // once so callers can skip the per-use random draw + Mathf.Cos +
        // Mathf.Sin pair.
        public static readonly Vector2[] wobbleBank = new Vector2[SIZE];
        private static int wobbleIdx;

        static BlastTrig()
        {
            for (int i = 0; i < SIZE; i++)
            {
                // Entries are (sin, cos) so angle 0 points along +Z and 90 along +X, matching the
                // game's heading convention.
                float rad = i / DEG_TO_IDX * Mathf.Deg2Rad;
                unitDir[i] = new Vector2(Mathf.Sin(rad), Mathf.Cos(rad));
            }
            for (int i = 0; i < SIZE; i++)
            {
                // Wobble vectors are stored as (cos, sin) of a small offset, a rotation pair
                // rather than a heading in the unitDir convention.
                float off = (BlastRand.Unit() * 2f - 1f) * MAX_WOBBLE_DEG;
                float rad = off * Mathf.Deg2Rad;
                wobbleBank[i] = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
            }
        }

        /// <summary>
        /// Return the unit vector in RimWorld's angular convention —
        /// (sin(deg), cos(deg)) — for the wrapped angle. Negative degs
        /// produce equivalent positive indices via the same unsigned mask.
        /// </summary>
        public static Vector2 UnitDir(float deg)
        {
            // The cast truncates toward zero, and the AND on two's-complement ints wraps negative
            // indices, so -1 degree lands in slot 1021, the same as 359.
            int idx = (int)(deg * DEG_TO_IDX) & MASK;
            return unitDir[idx];
        }

        public static float Sin(float deg) => unitDir[(int)(deg * DEG_TO_IDX) & MASK].x;
        public static float Cos(float deg) => unitDir[(int)(deg * DEG_TO_IDX) & MASK].y;

        /// <summary>
        /// Pull a pre-computed wobble unit vector from the bank.
        /// </summary>
        public static Vector2 NextWobble()
        {
            // Walks the bank in order and wraps after 1024 draws, so the sequence repeats. The
            // shared counter is not synchronised.
            wobbleIdx = (wobbleIdx + 1) & MASK;
            return wobbleBank[wobbleIdx];
        }

        // Cardinal-and-intercardinal outward normals at 45-degree resolution.
        // Index 0 = (0, 0) for the unset case.
        public static readonly Vector2[] FaceNormals = new Vector2[]
        {
            Vector2.zero,                                  // 0: unset
            new Vector2(0f, 1f),                           // 1: N
            new Vector2(0.707f, 0.707f),                   // 2: NE
            new Vector2(1f, 0f),                           // 3: E
            new Vector2(0.707f, -0.707f),                  // 4: SE
            new Vector2(0f, -1f),                          // 5: S
            new Vector2(-0.707f, -0.707f),                 // 6: SW
            new Vector2(-1f, 0f),                          // 7: W
            new Vector2(-0.707f, 0.707f),                  // 8: NW
        };
    }
}
