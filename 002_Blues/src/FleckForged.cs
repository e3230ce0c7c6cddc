using RimWorld;
using UnityEngine;
using Verse;

namespace Blues
{
    /// <summary>
    /// Per-spark state for a forged fleck; extra fields come from a shared one-shot payload read in
    /// Setup.
    /// </summary>
    public struct FleckForged : IFleck
    {
        private float timeLeftSec;

        private Vector3 velocity;

        private float rotationRate;

        private bool jitterCurve;

        private float traveled;
        private float flightDistTotal;
        public int collision;
        public float angler;
        public IntVec3 startpos;
        public float burner;
        public bool hasFired;
        private int graceTicks;
        private int ticksAlive;

        public float recoilChance;
        public int bouncesUsed;
        public int maxBounces;
        public bool hasBounced;

        public FleckStatic baseData;

        public FleckCreationData creationData;

        private Vector2 ellipseCenter;

        private bool orbitCenter;

        private float randomPhase;

        private bool orbitRing;
        private bool orbitEntered;   // one-way latch: track r, but never converge below Min
        private float orbitRMin;   // lower bound of the wander radius
        private float orbitRMax;   // upper bound of the wander radius
        private float orbitOmegaDeg;   // signed degrees-per-second swirl
        private float orbitRTarget;   // the radius the beam is currently drifting toward
        private float orbitRLo;       // sub-band lower bound around the target
        private float orbitRHi;       // sub-band upper bound around the target
        private float orbitDrift01;   // radial drift amplitude 0..1, as a fraction of the band
        private float orbitDriftW;   // rad/s, how fast the beam wanders through its band
        private float orbitDriftPhase; // accumulated wander phase (random start per beam)
        private float orbitRadialRate; // units/sec converge rate
        private float orbitRadiusCur;  // actual distance from ellipseCenter, this frame
        private float orbitAngleDeg;   // current angular position; advances instead of storing X/Z

        private int hasLight;
        private Vector2 sunDir;
        public Color baseColor;

        public bool Flying => timeLeftSec > 0f;

        public float Speed
        {
            get { return GenGeo.MagnitudeHorizontal(velocity); }
            set
            {
                if (value <= 0f)
                {
                    velocity = Vector3.zero;
                    return;
                }

                if (velocity == Vector3.zero)
                {
                    velocity = new Vector3(0f, 0f, value);
                    return;
                }

                velocity = velocity.normalized * value;
            }
        }

        public void Setup(FleckCreationData c)
        {
            baseData = default(FleckStatic);
            baseData.Setup(c);
            startpos = baseData.spawnPosition.ToIntVec3();
            // With no air time given, the spark flies for 1 second.
            timeLeftSec = c.airTimeLeft ?? 1f;
            // The payload is shared and consumed by the first fleck set up after it is filled;
            // clearing HasPayload below keeps later flecks from reusing it.
            if (FleckSystemForged.HasPayload)
            {
                ForgedFleckPayload p = FleckSystemForged.Box;
                angler = p.angler;
                recoilChance = Mathf.Clamp01(p.recoilChance);
                collision = p.collision;
                burner = p.burner;
                jitterCurve = p.jitterCurve;
                randomPhase = p.randomPhase;
                ellipseCenter = p.ellipseCenter;
                orbitCenter = p.orbitCenter;
                orbitRing = p.orbitRing;
                if (orbitRing)
                {
                    orbitOmegaDeg = p.orbitOmegaDeg;
                    orbitRMin = Mathf.Max(0f, p.orbitRadiusMin);
                    // RMax is raised to RMin if smaller, so the band is never inverted.
                    orbitRMax = Mathf.Max(orbitRMin, p.orbitRadiusMax);

                    orbitDrift01 = Mathf.Clamp01(p.orbitRadiusDrift);
                    // Turns per second become radians per second, so 0.5 gives about 3.14 rad/s.
                    orbitDriftW = Mathf.Max(0f, p.orbitDriftSpeed) * (2f * Mathf.PI);
                    // The floor of 0.01 keeps the radius from stalling completely.
                    orbitRadialRate = Mathf.Max(0.01f, p.orbitRadialRate);

                    // Pick a per-beam target radius within the band, weighted by a power-law
                    // bias so the crowd can cluster toward one end of the ring.
                    //   bias = 0 -> evenly uniform across the band
                    //   bias > 0 -> exponent e = 1 + bias; density proportional to r^(e-1),
                    //                so higher bias concentrates beams near Max
                    float bias = Mathf.Max(0f, p.orbitRadiusBias);
                    float u = BlastRand.Unit();
                    float egamma = 1f + bias;
                    if (Mathf.Abs(egamma - 1f) < 0.0001f)
                    {
                        orbitRTarget = Mathf.Lerp(orbitRMin, orbitRMax, u);
                    }
                    else
                    {
                        float aa = Mathf.Pow(orbitRMin, egamma);
                        float bb = Mathf.Pow(orbitRMax, egamma);
                        // Inverse CDF of the power law, e.g. Min 1, Max 3, bias 1, u 0.5: aa 1, bb
                        // 9, target sqrt(5) ≈ 2.24.
                        orbitRTarget = Mathf.Pow(aa + u * (bb - aa), 1f / egamma);
                    }

                    if (orbitCenter)
                    {
                        // For example drift 0.5 on a band from 1 to 3 gives halfBand 0.5, clipped
                        // to the band by the next two lines.
                        float halfBand = 0.5f * orbitDrift01 * (orbitRMax - orbitRMin);
                        orbitRLo = Mathf.Max(orbitRMin, orbitRTarget - halfBand);
                        orbitRHi = Mathf.Min(orbitRMax, orbitRTarget + halfBand);

                        // Random starting phase so each beam picks a different point on the
                        // sine, otherwise every beam would oscillate in lockstep.
                        orbitDriftPhase = BlastRand.Unit() * (2f * Mathf.PI);

                        // Figure the beam's current radius and angular position from its
                        // actual spawn location, so it picks up seamlessly from wherever
                        // it was spawned. No stored X/Z needed.
                        Vector3 wp = baseData.spawnPosition;
                        Vector2 xz = new Vector2(wp.x - ellipseCenter.x, wp.z - ellipseCenter.y);
                        float r0 = xz.magnitude;
                        orbitRadiusCur = r0;
                        // A beam spawned already at or past Min starts latched, so it is never
                        // pulled inward.
                        orbitEntered = r0 >= orbitRMin;

                        // Atan2(x, z) makes angle 0 point along +z, matching sin to x and cos to z
                        // in the position update.
                        orbitAngleDeg = xz.sqrMagnitude > 1e-6f
                            ? Mathf.Atan2(xz.x, xz.y) * Mathf.Rad2Deg
                            : BlastRand.Unit() * 360f;
                    }
                }
                hasLight = p.hasLight;
                if (hasLight > 0)
                {
                    sunDir = p.sunDir;
                    baseColor = (Color)c.instanceColor;
                }
                FleckSystemForged.HasPayload = false;
            }
            else
            {
                recoilChance = 0f;
            }
            bouncesUsed = 0;
            maxBounces = 1;
            hasBounced = false;
            rotationRate = c.rotationRate;
            SetVelocity(c.velocityAngle, c.velocitySpeed);
            // The floor keeps the remaining-time division in TryBounce finite for zero-speed
            // sparks.
            flightDistTotal = Mathf.Max(0.001f, Speed * timeLeftSec);
            // Non-centred ring sparks get extra range equal to their target radius, used up by the
            // boosted early speed.
            if (orbitRing && !orbitCenter) flightDistTotal += orbitRTarget;
            traveled = 0f;
            // Dynamic collisions are ignored for the first two ticks so a spark does not hit what
            // launched it.
            graceTicks = 2;
            ticksAlive = 0;
        }

        public bool TimeInterval(float deltaTime, Map map)
        {
            // A burner spark that would expire this interval ignites one cell-step ahead along its
            // heading, once.
            if (burner > 0 && !hasFired && timeLeftSec > 0 && timeLeftSec - deltaTime <= 0)
            {
                Vector3 curPos = baseData.position.worldPosition;
                float curSpd = velocity.magnitude;
                IntVec3 fireCell = curSpd > 1e-6f ? (curPos + (velocity / curSpd) * 0.6f).ToIntVec3() : curPos.ToIntVec3();
                StopHere(map, fireCell);
            }
            if (baseData.TimeInterval(deltaTime, map))
            {
                return true;
            }
            ticksAlive++;
            if (!Flying)
            {
                return false;
            }
            if (timeLeftSec > 0f)
            {
                timeLeftSec -= deltaTime;
            }
            float speedNow = Speed;
            // A centred orbit still moves at zero speed, because its velocity is derived from its
            // position below.
            if (speedNow <= 0f && !(orbitRing && orbitCenter))
            {
                return false;
            }
            Vector3 curWP = baseData.position.worldPosition;
            if (orbitRing)
            {
                // After a bounce, a centred orbit falls through to the swirl branch and keeps its
                // bounced velocity.
                if (orbitCenter && !hasBounced)
                {
                    // Advance the angle in lockstep with orbitOmegaDeg.
                    orbitAngleDeg += orbitOmegaDeg * deltaTime;

                    // Advance the current target radius along the per-beam sub-band, so
                    // the beam wanders and drifts through its band rather than crawling
                    // straight to a single converge point. Wander is a sine over a random
                    // phase, which makes each beam's wander pattern independent of its
                    // siblings; when drift is 0 the band collapses to one point
                    // and the target is held constant.
                    float rTargetCur = orbitRTarget;
                    if (orbitRHi > orbitRLo)
                    {
                        orbitDriftPhase += orbitDriftW * deltaTime;
                        rTargetCur = Mathf.Lerp(orbitRLo, orbitRHi, 0.5f * (1f + Mathf.Sin(orbitDriftPhase)));
                    }

                    orbitRadiusCur = Mathf.MoveTowards(orbitRadiusCur, rTargetCur, orbitRadialRate * deltaTime);

                    // Latch orbitEntered once r has reached the band, so we
                    // never drift back below Min after arriving.
                    if (orbitRadiusCur >= orbitRMin) orbitEntered = true;

                    // While outside the band, clamp r from below at 0; while inside,
                    // clamp strictly at Min so the converge can't push the beam
                    // further toward the center.
                    float rLower = orbitEntered ? orbitRMin : 0f;
                    orbitRadiusCur = Mathf.Clamp(orbitRadiusCur, rLower, orbitRMax);

                    float sAng = BlastTrig.Sin(orbitAngleDeg);
                    float cAng = BlastTrig.Cos(orbitAngleDeg);
                    Vector3 wp = new Vector3(
                        ellipseCenter.x + orbitRadiusCur * sAng,
                        curWP.y,
                        ellipseCenter.y + orbitRadiusCur * cAng);
                    // Derive the velocity from the absolute position change so the
                    // collision math still sees a sensible direction. Guard the
                    // divide so we don't blow up at deltaTime == 0.
                    velocity = deltaTime > 0f ? (wp - curWP) / deltaTime : velocity;
                }
                else
                {
                    // Tangential swirl: rotate the beam's existing velocity by a
                    // per-tick angle proportional to omega. We rotate the velocity
                    // directly rather than reconstructing from a stored angle, which
                    // both saves a field and lets the trajectory pick up gracefully
                    // if the beam also bounces mid-orbit.
                    float dThetaDeg = orbitOmegaDeg * deltaTime;
                    float cs = BlastTrig.Cos(dThetaDeg);
                    float sn = BlastTrig.Sin(dThetaDeg);
                    float vx0 = velocity.x;
                    float vz0 = velocity.z;
                    // This is a 2D rotation of velocity, so the speed is unchanged.
                    velocity.x = vx0 * cs + vz0 * sn;
                    velocity.z = -vx0 * sn + vz0 * cs;
                }
            }
            if (jitterCurve)
            {
                float jitterRate = 10f + randomPhase % 10f;
                float jitterAngle = (ticksAlive * jitterRate + randomPhase) % 360f;
                // The tilt swings within ±4 degrees around the heading.
                float jitterTilt = BlastTrig.UnitDir(jitterAngle).x * 4f;
                Vector2 tiltDir = BlastTrig.UnitDir(jitterTilt);
                float vx = velocity.x;
                velocity.x = vx * tiltDir.y - velocity.z * tiltDir.x;
                velocity.z = vx * tiltDir.x + velocity.z * tiltDir.y;
            }
            baseData.exactRotation = velocity.AngleFlat() + baseData.def.rotateTowardsMoveDirectionExtraAngle + rotationRate * baseData.ageSecs;
            // A stalled spark only re-commits its position, which refreshes the draw offset.
            if (speedNow <= 1e-06f)
            {
                Commit(curWP);
                return false;
            }
            float moveSpeed = speedNow;
            if (orbitRing && !orbitCenter
                && orbitRadialRate > 0.01f
                && orbitRTarget > 0.01f)
            {
                // The extra speed fades quadratically, e.g. halfway to the target radius it adds
                // rate × 0.25.
                float progress = traveled / orbitRTarget;
                if (progress < 1f)
                {
                    float prog = 1f - progress;
                    moveSpeed += orbitRadialRate * prog * prog;
                }
            }
            float stepDist = moveSpeed * deltaTime;
            // Divide by the real speed, not moveSpeed, so moveDir stays a unit vector.
            Vector3 moveDir = velocity / speedNow;
            Vector3 nextPos = curWP + moveDir * stepDist;
            IntVec3 nextCell = nextPos.ToIntVec3();
            IntVec3 curCell = curWP.ToIntVec3();
            // Off-map movement is not processed; the spark stays where it was this tick.
            if (!curCell.InBounds(map) || !nextCell.InBounds(map))
            {
                return false;
            }
            // Collision is tested only when the spark enters a new cell other than its spawn cell.
            if (nextCell != curCell && nextCell != startpos)
            {
                // The effective level is the lower of the global setting and the spark's own.
                int collisionLevel = Mathf.Min(BlastSet.collision, collision);
                if (collisionLevel >= 1 && nextCell.Filled(map) && !(nextCell.GetDoor(map)?.Open ?? false))
                {
                    // A spark already inside a solid cell freezes in place without igniting.
                    bool insideSolid = curCell.Filled(map) && !(curCell.GetDoor(map)?.Open ?? false);
                    if (!insideSolid)
                    {
                        Vector3 contactNormal;
                        Vector3 entryPoint = FindCellEntryPoint(curWP, moveDir, nextCell, out contactNormal);
                        IntVec3 entryCell = entryPoint.ToIntVec3();
                        // If the entry point lands in another solid cell, as at corners, the spark
                        // stops there.
                        if (entryCell != nextCell && entryCell.InBounds(map) && entryCell.Filled(map) && !(entryCell.GetDoor(map)?.Open ?? false))
                        {
                            StopHere(map, nextCell);
                            return false;
                        }
                        Commit(entryPoint);
                        float entryDist = (entryPoint - curWP).MagnitudeHorizontal();
                        traveled += entryDist;
                        if (TryBounce(contactNormal, map))
                        {
                            return false;
                        }
                        StopHere(map, nextCell);
                        return false;
                    }
                    timeLeftSec = 0f;
                    Speed = 0f;
                    rotationRate = 0f;
                    return false;
                }
                if (ticksAlive > graceTicks && collisionLevel >= 3 && BlastRay.CheckDynamicCollision(map, nextCell, collisionLevel))
                {
                    traveled += stepDist;
                    Commit(nextPos);
                    StopHere(map, nextCell);
                    return false;
                }
            }
            traveled += stepDist;
            Commit(nextPos);
            // The tint refreshes every 4th tick, staggered by spawn column so sparks don't all
            // update on one tick.
            if (hasLight > 0 && ((ticksAlive + startpos.x) & 3) == 0)
            {
                Vector2 dirToBeam = new Vector2(nextPos.x, nextPos.z);
                Vector2 dirToCenter = dirToBeam - ellipseCenter;
                Vector2 dirNorm = dirToCenter.normalized;
                float dotVal = Vector2.Dot(dirNorm, sunDir);
                float t01 = (dotVal + 1f) * 0.5f;
                // The factor runs from 0.85 (0.75 when hasLight > 1) facing away from the sun to
                // 1.15 facing it.
                float modifier = Mathf.Lerp(0.85f - ((hasLight > 1) ? 0x1 : 0x0) * 0.1f, 1.15f, t01);
                baseData.instanceColor = new Color(
                    Mathf.Clamp01(baseColor.r * modifier),
                    Mathf.Clamp01(baseColor.g * modifier),
                    Mathf.Clamp01(baseColor.b * modifier),
                    baseColor.a);
            }
            // Returning true lets the caller drop a fleck that has left the map.
            IntVec3 pos = new IntVec3(baseData.position.worldPosition);
            if (!pos.InBounds(map))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds where the ray first crosses a face of the cell; the normal points back toward the
        /// ray origin.
        /// </summary>
        private static Vector3 FindCellEntryPoint(Vector3 from, Vector3 dir, IntVec3 cell, out Vector3 normal)
        {
            float t = float.MaxValue;
            normal = Vector3.zero;
            if (dir.x > 1e-06f)
            {
                float tx = (cell.x - from.x) / dir.x;
                if (tx > 0f && tx < t) { t = tx; normal = new Vector3(-1f, 0f, 0f); }
            }
            else if (dir.x < -1e-06f)
            {
                float tx = (cell.x + 1f - from.x) / dir.x;
                if (tx > 0f && tx < t) { t = tx; normal = new Vector3(1f, 0f, 0f); }
            }

            if (dir.z > 1e-06f)
            {
                float tz = (cell.z - from.z) / dir.z;
                if (tz > 0f && tz < t) { t = tz; normal = new Vector3(0f, 0f, -1f); }
            }
            else if (dir.z < -1e-06f)
            {
                float tz = (cell.z + 1f - from.z) / dir.z;
                if (tz > 0f && tz < t) { t = tz; normal = new Vector3(0f, 0f, 1f); }
            }

            // Stops 0.05 short of the face so the committed point stays outside the wall; with no
            // crossing it returns the start.
            return t < float.MaxValue
                ? from + dir * Mathf.Max(0f, t - 0.05f)
                : from;
        }

        private void Commit(in Vector3 pos)
        {
            Vector3 posOffset = (new Vector3(0.5f, 0f, 0.5f) - baseData.def.scalingAnchor).ScaledBy(baseData.AddedScale);
            baseData.position = new FleckDrawPosition(
                pos,
                0f,
                posOffset,
                baseData.def.unattachedDrawOffset,
                Vector3.zero);
        }

        private bool TryBounce(Vector3 normal, Map map)
        {
            // With maxBounces set to 1 and the hasBounced latch, a spark bounces at most once.
            if (hasBounced || bouncesUsed >= maxBounces) return false;
            if (normal == Vector3.zero) return false;
            if (recoilChance <= 0f) return false;

            float speed = Speed;
            if (speed <= 0f) return false;

            if (!BlastRand.Chance(recoilChance)) return false;

            float oldAngle = velocity.AngleFlat();
            float newAngle = BlastRay.BounceAngle(oldAngle, normal);
            Vector3 origin = baseData.position.worldPosition;

            // Probes 1.5 units along the new heading and cancels the bounce if anything is hit.
            BlastRay.Raycast(map, origin, newAngle, 1.5f,
                             Mathf.Min(BlastSet.collision, collision),
                             out int hitType, out _);
            if (hitType != 0) return false;

            SetVelocity(newAngle, speed);
            baseData.exactRotation += Mathf.DeltaAngle(oldAngle, newAngle);
            rotationRate = -rotationRate;
            hasBounced = true;
            bouncesUsed++;
            // Remaining time is the unspent distance over speed, e.g. 4 left at speed 2 is 2 s,
            // never below 0.05 s.
            timeLeftSec = Mathf.Max(0.05f, (flightDistTotal - traveled) / speed);
            return true;
        }

        private void StopHere(Map map, IntVec3 cell)
        {
            timeLeftSec = 0f;
            Speed = 0f;
            rotationRate = 0f;
            if (burner > 0 && !hasFired)
            {
                hasFired = true;
                // A spark stopping in its own spawn cell never ignites or sprinkles.
                if (cell.InBounds(map) && cell != startpos)
                {
                    // burner acts both as a percent chance and as the fire size; values of 1 or
                    // less never start a fire.
                    if (burner > 1f && BlastRand.Chance(burner / 100f))
                    {
                        FireUtility.TryStartFireIn(cell, map, burner);
                    }
                    // Sprinkles face opposite the launch angle, wrapped to 0–360.
                    float sprinkleAngle = (angler + 180f) % 360f;
                    EffectRunner.CreateAt(baseData.position.worldPosition, map, ForgeDefs.FireSprinkles, sprinkleAngle);
                }
            }
        }

        public void SetVelocity(float angle, float speed)
        {
            // The 2D direction maps y onto world z; vertical velocity is always zero.
            Vector2 dir = BlastTrig.UnitDir(angle);
            velocity = new Vector3(dir.x * speed, 0f, dir.y * speed);
        }

        public Vector3 GetPosition()
        {
            return baseData.position.worldPosition;
        }

        public void Draw(DrawBatch batch)
        {
            baseData.Draw(batch);
        }
    }
}
