/*
 * Casts straight rays over a map's cell grid and works out where they stop and how they rebound.
 * Raycast walks cell boundaries from a start point and halts at the map edge or at an edifice, as
 * the collision level allows. It reports the distance travelled, a hit type (0 none, 1 solid or
 * edge, 2 other edifice) and an axis-aligned normal. BounceAngle turns a heading and such a normal
 * into a new jittered heading, and CheckDynamicCollision adds random hits on things in one cell at
 * higher levels.
 */
using UnityEngine;
using Verse;
using RimWorld;

namespace Blues
{
    public static class BlastRay
    {
        internal static float BounceAngle(float incomingAngleDeg, Vector3 normal)
        {
            // A zero normal, which Raycast leaves when nothing was hit, sends the ray roughly back
            // the way it came: 10° becomes 190° plus up to ±45°.
            if (normal == Vector3.zero)
            {
                float backward = incomingAngleDeg + 180f + BlastRand.Range(-45f, 45f);
                // C# % keeps the dividend's sign, so a negative remainder is lifted back into
                // 0–360.
                backward %= 360f;
                if (backward < 0f) backward += 360f;
                return backward;
            }
            Vector2 incoming = BlastTrig.UnitDir(incomingAngleDeg);
            Vector3 in3 = new Vector3(incoming.x, 0f, incoming.y);
            Vector3 reflected = Vector3.Reflect(in3, normal);
            // Clamping keeps Acos safe from rounding just outside ±1; the result is the angle
            // between the bounce and the normal.
            float cos = Mathf.Clamp(Vector3.Dot(reflected.normalized, normal), -1f, 1f);
            float reflectedPitchDeg = Mathf.Acos(cos) * Mathf.Rad2Deg;
            // Jitter is capped so the bounce stays at least 5° clear of the surface: a head-on hit
            // (0° pitch) gets the full ±15°, an 80° glancing one only ±5°, and 85° or more gets
            // none.
            float safeSpread = Mathf.Clamp(90f - reflectedPitchDeg - 5f, 0f, 15f);
            float jitter = safeSpread > 0f
                ? BlastRand.Range(-safeSpread, safeSpread)
                : 0f;

            float finalAngle = (reflected.AngleFlat() + jitter) % 360f;
            if (finalAngle < 0f) finalAngle += 360f;
            return finalAngle;
        }

        // ----- Straight grid march -----
        //
        // originCell (Nullable) = cell where the ray fires from; when set, a filled
        // starting cell is treated as a collision surface and the bounce normal points
        // toward the origin cell.

        // Convenience overload — accepts an angle and decomposes it to a (dx, dz)
        // direction once before delegating.
        public static float Raycast(Map map, Vector3 start, float angleDeg,
                                    float maxDist, int collisionLevel,
                                    out int hitType, out Vector3 hitNormal,
                                    IntVec3? originCell = null)
        {
            Vector2 dir = BlastTrig.UnitDir(angleDeg);
            return Raycast(map, start, dir.x, dir.y,
                           maxDist, collisionLevel,
                           out hitType, out hitNormal, originCell);
        }

        // Float-dx/dz primary: skips the per-call UnitDir lookup that the angle
        // overload pays.
        public static float Raycast(Map map, Vector3 start, float dirX, float dirZ,
                                    float maxDist, int collisionLevel,
                                    out int hitType, out Vector3 hitNormal,
                                    IntVec3? originCell = null)
        {
            hitType = 0;
            hitNormal = Vector3.zero;
            // A non-positive range or a missing map counts as a miss, returning maxDist with
            // hitType 0 and a zero normal.
            if (maxDist <= 0f || map == null) return maxDist;

            IntVec3 startCell = start.ToIntVec3();
            // With an origin given, a ray spawned inside a filled cell that is not an open door
            // hits at distance 0 instead of marching out through the wall.
            if (originCell.HasValue && collisionLevel >= 1)
            {
                if (startCell.InBounds(map) && startCell.Filled(map)
                    && startCell.GetDoor(map)?.Open != true)
                {
                    hitType = 1;
                    IntVec3 opposite = originCell.Value;
                    if (opposite != startCell && !opposite.Filled(map))
                    {
                        Vector3 toOpp = (opposite - startCell).ToVector3();
                        // The normal is the dominant axis toward the origin, and z wins ties:
                        // origin (5,3) from start (4,7) gives (1,-4) and normal (0,0,-1).
                        hitNormal = Mathf.Abs(toOpp.x) > Mathf.Abs(toOpp.z)
                            ? new Vector3(Mathf.Sign(toOpp.x), 0f, 0f)
                            : new Vector3(0f, 0f, Mathf.Sign(toOpp.z));
                    }
                    else
                    {
                        hitNormal = new Vector3(-dirX, 0f, -dirZ).normalized;
                    }
                    return 0f;
                }
            }

            // Boundary-to-boundary grid traversal.
            int cellX = startCell.x;
            int cellZ = startCell.z;

            int stepX = dirX > 0 ? 1 : (dirX < 0 ? -1 : 0);
            int stepZ = dirZ > 0 ? 1 : (dirZ < 0 ? -1 : 0);

            float invDirX = stepX != 0 ? 1f / dirX : 0f;
            float invDirZ = stepZ != 0 ? 1f / dirZ : 0f;

            float tDeltaX = stepX != 0 ? Mathf.Abs(invDirX) : float.PositiveInfinity;
            float tDeltaZ = stepZ != 0 ? Mathf.Abs(invDirZ) : float.PositiveInfinity;

            // tMax is the ray parameter at the first cell boundary on that axis, and tDelta is the
            // cost of each further cell: start.x 4.3 with dirX 0.6 gives tMaxX 1.17 and tDeltaX
            // 1.67.
            float tMaxX = stepX > 0 ? (cellX + 1 - start.x) * invDirX
                        : stepX < 0 ? (cellX - start.x) * invDirX
                                    : float.PositiveInfinity;
            float tMaxZ = stepZ > 0 ? (cellZ + 1 - start.z) * invDirZ
                        : stepZ < 0 ? (cellZ - start.z) * invDirZ
                                    : float.PositiveInfinity;

            while (true)
            {
                float t;
                int face;
                // The nearer boundary is crossed first, with ties stepping z, and the start cell
                // itself is never tested. A zero direction leaves t infinite, so the next check
                // returns maxDist.
                if (tMaxX < tMaxZ) { t = tMaxX; cellX += stepX; tMaxX += tDeltaX; face = 0; }
                else               { t = tMaxZ; cellZ += stepZ; tMaxZ += tDeltaZ; face = 1; }

                if (t >= maxDist) return maxDist;

                IntVec3 cell = new IntVec3(cellX, 0, cellZ);
                if (!cell.InBounds(map))
                {
                    hitType = 1;
                    hitNormal = face == 0 ? new Vector3(-stepX, 0f, 0f) : new Vector3(0f, 0f, -stepZ);
                    return t;
                }

                Thing edifice = map.edificeGrid[cell];
                if (edifice != null)
                {
                    // Level 1 stops only at full-fill edifices that are not open doors; level 2
                    // also stops at any other edifice, as hit type 2.
                    if (collisionLevel >= 1 && edifice.def.fillPercent == 1f)
                    {
                        Building_Door door = edifice as Building_Door;
                        if (door == null || !door.Open)
                        {
                            hitType = 1;
                            hitNormal = face == 0 ? new Vector3(-stepX, 0f, 0f) : new Vector3(0f, 0f, -stepZ);
                            return t;
                        }
                    }
                    if (collisionLevel >= 2)
                    {
                        hitType = 2;
                        hitNormal = face == 0 ? new Vector3(-stepX, 0f, 0f) : new Vector3(0f, 0f, -stepZ);
                        return t;
                    }
                }
            }
        }

        public static bool CheckDynamicCollision(Map map, IntVec3 cell, int collisionLevel)
        {
            var list = map.thingGrid.ThingsListAt(cell);
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                Thing thing = list[i];
                // Each thing rolls separately and the first success counts; pawns hit with chance
                // 0.7 × body size, so size 1 gives 0.7 and size 2 is certain.
                if (collisionLevel >= 3 && thing is Pawn pawn)
                {
                    if (BlastRand.Chance(Mathf.Clamp01(pawn.BodySize * 0.7f)))
                        return true;
                }
                if (collisionLevel >= 4)
                {
                    if (thing is Plant plant)
                    {
                        // Trees weigh 0.8 and other plants 0.2, scaled by growth: a half-grown
                        // tree hits 40% of the time.
                        float chance = Mathf.Clamp01((plant.def?.plant?.IsTree == true ? 0.8f : 0.2f) * Mathf.Clamp01(plant.Growth));
                        if (BlastRand.Chance(chance))
                            return true;
                    }
                    else if (thing.def.category == ThingCategory.Item)
                    {
                        if (BlastRand.Chance(0.2f))
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
