using System;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace Blues
{
    public class EffectRunner
    {
        // ---------------------------------------------------------------
        // Does not do anything on its own - used by CompForgeEmitter
        // Destroyed as soon as effect is meant to end, or at time of death of the Forge that aligned it (whichever occurs first)
        // ---------------------------------------------------------------

        // Cache for per-instruction derived values (angle/rotation/offset)
        internal struct FleckRT
        {
            public float angle0;
            /// <summary>
            /// Holds sin and cos of angle0 so Beat skips the trig unless a behavior changes the
            /// angle.
            /// </summary>
            public float cosA, sinA;   // cos(theta), sin(theta) for angle0
            public float xo, zo;       // rotated instruction.lx,lz offset
            /// <summary>
            /// Fractional spawn budget carried between ticks so low per-tick rates still spawn over
            /// time.
            /// </summary>
            public float spawnRemainder;
            public int nextBurstTick;
        }

        internal FleckRT[] rt;
        internal Map map;

        internal SingleTakeDef rDef;

        internal ActionManager actMan;

        internal Thing parent;
        internal Thing launcher;

        internal CompForgedEmitter emitter;

        internal Vector3 origin;
        internal IntVec3 originCell;

        public bool IsDestroyed { get; private set; }
        internal int tick;
        internal int duration;

        /// <summary>
        /// Multiplies ranges, offsets and ellipse radii of every instruction.
        /// </summary>
        public float scale = 1f;
        /// <summary>
        /// -1 means no base angle was given and the launcher's rotation is used.
        /// </summary>
        internal float baseAngle; //From forge beam
        internal float projSped; //From blueprint projectile
        internal float projRang; //From blueprint projectile
        internal bool trackMovement; // Should the runner follow the parent as it moves?

        public EffectRunner() { }

		// ---------------------------------------------------------------
		// Core

		// Creates a new runner and assigns the SingleTakeDef to it
		// All other public functions rely on this
		// ---------------------------------------

		private static EffectRunner Instantiate(Map map, SingleTakeDef effectDef, Vector3 origin, float scale = 1f, float angle = -1f,
			float projSpeed = 0f, float projRange = 0f, Thing launcher = null, Thing parent = null, bool trackMovement = false)
		{
			// Callers receive null here; AddEffect and CreateAttached callers must handle it.
			if (map == null || effectDef == null) return null;

			var runner = new EffectRunner
			{
				map = map,
				rDef = effectDef,
				duration = effectDef.Duration,
				scale = (scale > 0f) ? scale : 1f,
				baseAngle = angle,
				projSped = projSpeed,
				projRang = projRange,
				launcher = launcher,
				parent = parent,
				trackMovement = trackMovement
				// Everything else gets default values
			};

			runner.ResetOrigin(origin);
			runner.BuildAllRuntimes();

			// actMan is only fetched when light or blinding brightness is needed, so MakeFleck
			// must accept a null actMan.
			if (runner.rDef.HasLight || runner.rDef.blindingBright)
			{
				runner.actMan = runner.map?.GetComponent<ActionManager>();

				if (runner.rDef.HasLight)
				{
					runner.actMan.CheckSkylight();
				}
				if (runner.rDef.blindingBright)
				{
					runner.actMan.ColorSkies();
				}
			}

			if (runner.rDef.HasFlicker)
			{
				// Prep the flicker colors
				runner.emitter = runner.parent?.TryGetComp<CompForgedEmitter>();
				runner.emitter?.UpdateColorPalette();
			}

			return runner;
		}

		// ----------------------------------
		// Public spawners

				// For things that should exist until the moment their parent (component) is destroyed
				// >>The parent (Thing) can be either a Building, Projectile, or Pawn
				public static EffectRunner CreateAttached(Thing parent, SingleTakeDef effectDef)
		{
			if (parent?.Map == null || !parent.Position.InBounds(parent.Map)) return null;

			// Buildings do not move, so only other parents get their origin re-read every tick.
			var runner = Instantiate(parent.Map, effectDef, parent.DrawPos, 1f, -1f, 0f, 0f,
				launcher: parent, parent: parent, trackMovement: !(parent is Building));

			return runner;
		}

		// For one time effects - heads-off, explosive bursts, etc
		// Registers in ActionManager and is automatically killed at the end of the set duration
		// >>Launchers can be Buildings, Projectiles, or Pawns
		// >>If the launcher has a forge comp, it is used for angling
		public static void Create(Thing launcher, SingleTakeDef effectDef, float scale = 0f, float angle = -1f,
			float projSpeed = 0f, float projRange = 0f)
        {
			if (launcher?.Map == null || !launcher.Position.InBounds(launcher.Map)) return;

			var runner = Instantiate(launcher.Map, effectDef, launcher.DrawPos, scale, angle,
				projSpeed, projRange, launcher);

			launcher.Map.GetComponent<ActionManager>()?.AddEffect(runner);
		}


		// For one time effects that don't have anything to attach to
		// Operates the same as above but the origin is an arbitrary position instead of a set object
		// Angle is sometimes necessary to make the skyline flare even, also for setting effect direction
		public static void CreateAt(Vector3 position, Map map, SingleTakeDef effectDef, float angle = 0f)
        {
			// The effect is placed at the given position with no launcher, so angles build from
			// north.
			if (!position.InBounds(map)) return;

			var runner = Instantiate(map, effectDef, position, angle: angle);

			map.GetComponent<ActionManager>()?.AddEffect(runner);
		}

		//                 Cache (per given SingleTakeDef)
		internal void BuildAllRuntimes()
        {
			var list = rDef?.fleckInstructions;
			if (list == null || list.Count == 0) { rt = null; return; }

			int n = list.Count;
			// The array is reused when the count matches, but every entry is rewritten below;
			// nextBurstTick and spawnRemainder survive the reuse.
			if (rt == null || rt.Length != n) rt = new FleckRT[n];

			float lowAngleBefore = 0f, lowAngleNow = 0f;

			//Launcher's angle to build from
			if (baseAngle != -1f) lowAngleNow = baseAngle;
			else lowAngleBefore = (launcher != null && (launcher.TryGetComp<CompForgedEmitter>()?.Props?.rotateWithParent ?? true)) ? launcher.Rotation.AsAngle : Rot4.North.AsAngle;

			// Adding 720 before the modulo keeps the launcher-minus-direction sum positive for
			// directions up to 720, e.g. 90 - 180 + 720 = 630, which becomes 270.
			for (int k = 0; k < n; k++)
				{
					var f = list[k];
					var spw = f.spawner;

					// Rotate from launcher
					float launcherAngle = (720 + lowAngleBefore - spw.direction) % 360f;

					// Rotate from base
					float angle = (launcherAngle + lowAngleNow) % 360f;
					// Modulo can still leave a negative result when baseAngle is negative.
					if (angle < 0) angle += 360f;

					// Get cos,sin once
					float cosA, sinA;
					if (angle == 0f) { cosA = 1f; sinA = 0f; }
					else
					{
						var u = BlastTrig.UnitDir(angle);
						// UnitDir returns x as sine and y as cosine, matching an angle measured
						// from north toward east.
						cosA = u.y; sinA = u.x;
					}

					// Pre-rotate (lx,lz) once
					float xo, zo;
					// The offset turns by the launcher angle only, not the base angle, so a beam
					// angle does not move the spawn point.
					if (!spw.hasOffset) { xo = 0f; zo = 0f; }
					else if (launcherAngle == 0f) { xo = spw.lx; zo = spw.lz; }
					else
					{
						var v = BlastTrig.UnitDir(launcherAngle);
						float cs = v.y, sn = v.x;
						xo = spw.lx * cs + spw.lz * sn;
						zo = -spw.lx * sn + spw.lz * cs;
					}

					ref var dst = ref rt[k];
					dst.angle0 = angle;
					dst.cosA = cosA;
					dst.sinA = sinA;
					dst.xo = xo;
					dst.zo = zo;
				}
			
        }
		// Used to get the random position for each Fleck on an instruction
		internal static Vector2 SampleInEllipse(float rx, float rz)
		{
			// With both radii zero every fleck spawns at the center.
			if (rx <= 0f && rz <= 0f) return Vector2.zero;

			// Fix stream independence
			BlastRand.Unit();

			// t·|t| bunches samples toward the center on a one-axis line.
			if (rx <= 0f) { float t = BlastRand.Sym(); return new Vector2(0f, t * Mathf.Abs(t) * rz); }
			if (rz <= 0f) { float t = BlastRand.Sym(); return new Vector2(t * Mathf.Abs(t) * rx, 0f); }

			float ang = BlastRand.Unit() * 360f;
			BlastRand.Unit(); // Fix stream independence between Sym and Unit

			var dir = BlastTrig.UnitDir(ang);
			// A linear radius crowds points toward the center instead of spreading them evenly
			// over the area.
			float rho = BlastRand.Unit();

			return new Vector2(dir.x * rx * rho, dir.y * rz * rho);
		}

		// Used for moving parent - Forged Fire Emitters
		public void ResetOrigin(Vector3 norg)
        {
			origin = norg;
			originCell = origin.ToIntVec3();
		}
		//                Runner
		public void Tick()
        {
			if (IsDestroyed) return;
            try
			{
				Beat();
			}
			catch (Exception ex)
			{
				// ErrorOnce uses one fixed key, so only the first failing runner of any kind is
				// logged.
				Log.ErrorOnce($"[Forge] Effect stopped due to exception!\nDef: {rDef?.defName}\nLauncher: {launcher?.LabelShort}\nDetails: {ex.ToString()}", "EffectRunner".GetHashCode());
				Kill();
			}
		}
		public void Beat()
        {

			// Destroyed if and when parent component is destroyed
			if (parent != null)
            {
				if (parent.Destroyed || !parent.Spawned)
                {
					Kill();
					return;
                }
				// Attached runners loop: the tick wraps to zero after the duration and never
				// expire by time.
				if (tick > duration) tick = 0;

				if (trackMovement) ResetOrigin(parent.DrawPos);
            }
			// Or, if no parent at all, the timer is all that determines burn time
			else if (tick > duration)
            {
				Kill();
				return;
            }

			// Skip ticks to make up for the increase in game speed after 2x
			// Flag in settings is used here to confine the effects of this to fire visuals only

			if (BlastSet.timeSkip)
			{
				var s = Find.TickManager.CurTimeSpeed;
				if (s == TimeSpeed.Fast && (tick % 2 > 0))
				{ tick += 1; return; }
				if (s == TimeSpeed.Superfast && (tick % 4 > 0))
				{ tick += 1; return; }
				if (s == TimeSpeed.Ultrafast && (tick % 8 > 0))
				{ tick += 1; return; }
			}

			int beatTick = tick;

			var inst = rDef.fleckInstructions;
			int count = inst.Count;

			// Cache
			int collisionCap = BlastSet.collision; // Ship collision caps
			float particleMult = BlastSet.ParticleMult; // Settings
			float runScale = scale; // So we don't have to access an arg every time

			for (int k = 0; k < count; k++)
			{
				var f = inst[k];
				if (f.isFlash && !BlastSet.doFlash) continue; // Skip flashes if the user disables them

				if (!f.CanFleck(beatTick)) continue; // Check if this instruction is active at this tick

				ref var runt = ref rt[k]; // Cached values used from here on
											 
				var sp = f.spawner;

				bool fleckingBreak = false; // Flag for if the application of a burst tick interval allows the instruction to Fleck

				bool flick = f.isFlicker;
				// At scale 1 the factor is 1; at scale 0.5 it is 0.75, shrinking both spawn rate
				// and spawn area.
				float spawnScale = flick ? 1f : 0.5f + (runScale * 0.5f); // Flickers have their alpha overriden, everything else is brightened and dimmed based on scale

				if (sp.burstTickInterval.min + sp.burstTickInterval.max > 0)
				{
					// Tick zero restarts the burst timer, so looping attached runners begin
					// bursting again each cycle.
					if (beatTick == 0) runt.nextBurstTick = 0;
					if (beatTick < runt.nextBurstTick) continue;

					int rep = BlastRand.InRange(sp.burstTickInterval);
					// The interval is at least one tick, so a rolled zero still waits one tick.
					runt.nextBurstTick = beatTick + Mathf.Max(1, rep);

					// A random interval makes every fleck of the burst share one spawn point,
					// sampled once below.
					if (sp.burstTickInterval.min != sp.burstTickInterval.max) fleckingBreak = true;
				}

				// --------------------------
				// Spawn rate / budget

				// Tack on modifier based on target particle curve
				float spawnCurveMult = 1f;
				if (sp.spawnCurve != null)
				{
					int span = Mathf.Max(1, f.ActiveTicks.max - f.ActiveTicks.min);
					// t is the instruction's progress through its active window, 0 to 1; a span of
					// at least 1 prevents dividing by zero.
					float t = Mathf.Clamp01((float)(beatTick - f.ActiveTicks.min) / span);
					spawnCurveMult = sp.spawnCurve.Evaluate(t);
				}
				float per = sp.spawnPerTick * spawnCurveMult * particleMult * spawnScale;

				// With 0.3 per tick the remainder climbs 0.3, 0.6, 0.9, 1.2, and one fleck spawns
				// on the fourth tick, leaving 0.2.
				runt.spawnRemainder += per;
				int todo = (int)runt.spawnRemainder;
				runt.spawnRemainder -= todo;

				if (todo <= 0) continue; // Not enough budget to Fleck this cycle

				//Angle controls
				float currAngle = runt.angle0;
				float cosA = runt.cosA, sinA = runt.sinA;
				
				if (f.modifiesRot) // Skip is optimization in case there is no mod
                {
					f.behavior.Process(beatTick, ref currAngle); // <-- Modified angle
					var u = BlastTrig.UnitDir(currAngle);
					cosA = u.y;
					sinA = u.x;
                }

				float lx = runt.xo * spawnScale;
				float lz = runt.zo * spawnScale;
				float rx = sp.xr * spawnScale;
				float rz = sp.zr * spawnScale;

				float halfArc = sp.halfArc;

				var ellipseCenter = new Vector2(origin.x + lx, origin.z + lz);

				PhysicsProperties phys = f.physics;

				//Projectile
				bool progectile = phys.matchProjectile;
				float projectileRange, projectileRangeMin;
				bool hasSpeed;
				// A projectile-matched instruction uses the launching projectile's range, fixed on
				// both ends, in place of its own.
				if (progectile && projRang > 0)
				{
					projectileRange = projRang * runScale;
					projectileRangeMin = projRang * runScale;
					hasSpeed = (projSped > 0 || phys.speed.min > 0); // Override if this effect has been propagated from a projectile
				}
				else
				{
					projectileRange = phys.range.max * runScale;
					projectileRangeMin = phys.range.min * runScale;
					hasSpeed = phys.speed.min > 0;
				}
				// The settings cap limits how many hits a ray may register.
				int collSet = Mathf.Min(collisionCap, phys.collision);
				float recoilChance = phys.recoilChance;
				ThingDef projectile = phys.projectile;

				//Pre-defined ellipse dist
				float burstSampleX = 0f, burstSampleZ = 0f;
				if (fleckingBreak && sp.hasRange)
                {
					var sample = SampleInEllipse(rx, rz);
					burstSampleX = sample.x;
					burstSampleZ = sample.y;
                }
				

				int i = 0; 
				while (i < todo) 
				{
					var fdef = f.Def(beatTick);
					if (fdef == null) { i++; continue; }

					//Determine spawn point

					float sampleX = 0f;
					float sampleZ = 0f;
                    if (!sp.hasRange)
                    {
						sampleX = 0f;
						sampleZ = 0f;
					}
					else if (fleckingBreak)
                    {
						sampleX = burstSampleX;
						sampleZ = burstSampleZ;
                    }
					else
                    {
						var sample = SampleInEllipse(rx, rz);
						sampleX = sample.x;
						sampleZ = sample.y;
                    }

					Vector3 spawnPos = origin;
					// The sampled ellipse point is turned by the instruction angle before being
					// added to the offset origin.
					spawnPos.x += lx + (sampleX * cosA) + (sampleZ * sinA);
					spawnPos.z += lz - (sampleX * sinA) + (sampleZ * cosA);

					var c = spawnPos.ToIntVec3();
					if (!c.InBounds(map)) goto NextIter;

					// LOS - keeps flecks from spawning behind walls
					if (f.requireLOS)
					{
						float ddx = spawnPos.x - origin.x, ddz = spawnPos.z - origin.z;
						// Points within one cell of the origin skip the ray check.
						if (ddx * ddx + ddz * ddz > 1f)
						{
							BlastRay.Raycast(map, origin, ddx, ddz, 1f, 1, out int blocked2, out _, originCell);
							if (blocked2 == 1) goto NextIter;
						}
					}

					//Spawn direction
					BlastRand.Unit();
					float spreadRoll = BlastRand.Sym();
					// The squared spread packs directions toward the center of the arc.
					float parab = spreadRoll * Mathf.Abs(spreadRoll) * halfArc;

					float ang;
					if (sp.outward)
                    {
						// Outward directed - ignores the main angle set in the instruction
						// Used mostly for the explosions from auric death

						// Direction relative to ellipse center
						float dx = spawnPos.x - ellipseCenter.x, dz = spawnPos.z - ellipseCenter.y;
						// A point at the ellipse center has no outward direction and keeps the
						// instruction angle.
						if (dx * dx + dz * dz > 0.0001f) 
						{
							float outward = Mathf.Atan2(dx, dz) * Mathf.Rad2Deg;
							float delta = Mathf.DeltaAngle(currAngle, outward);

							// Apply arc cap
							if (sp.fireArc < 360f) delta = Mathf.Clamp(delta, -halfArc, halfArc);

							ang = currAngle + delta + parab;
						}
						else
                        {
							ang = currAngle + parab;
						}
                    }
                    else 
                    {
						// Standard direction
						ang = currAngle + parab;
					}
					
					//Speed
					float dist = 0f;
					if (hasSpeed)
					{
						dist = projectileRangeMin <= 0f
							? projectileRange
							: BlastRand.Range(projectileRangeMin, projectileRange);

						float distAdjust = dist;
						
						if (collSet >= 1)
						{
							// Raytrace - less wasteful than using SP from def (which also causes Flecks to bypass walls)
							float hitDist = BlastRay.Raycast(map, spawnPos, ang, dist + 0.5f, collSet, out int blocked, out Vector3 normal, originCell);

							// 0 = empty
							// 1 - hit things
							// 2 - in wall
							if (blocked == 1)
							{
								// Only hits within 0.8 of the start bounce back; farther hits cut
								// the path short instead.
								if (hitDist <= 0.8f)
								{
									// Visible ricochet
									if (normal != Vector3.zero)
									{
										Vector2 dir = BlastTrig.UnitDir(ang);
										var incoming = new Vector3(dir.x, 0f, dir.y);
										ang = Vector3.Reflect(incoming, normal).AngleFlat() + BlastRand.Range(-15f, 15f);
									}
									else
									{
										ang += 180f + BlastRand.Range(-45f, 45f); // Just full blast wides
									}

									// Reset origin point
									spawnPos = origin;

									// Recompute dist down the new angle
									if (projectile != null)
									{
										hitDist = BlastRay.Raycast(map, spawnPos, ang, dist + 0.5f, collSet, out blocked, out _);
										if (blocked == 1) distAdjust = Mathf.Max(0.1f, hitDist + BlastRand.Range(0.05f, 0.35f));
									}
								}
								else if (projectile != null)
								{
									// Cap the projectile to a position on the wall
									distAdjust = Mathf.Max(0.1f, hitDist + BlastRand.Range(0.05f, 0.35f));
								}
							}
							else if (blocked == 2 && !BlastRand.Chance(0.5f))
							{
								// Partially solve the problem - elevate fleck position
								distAdjust = Mathf.Max(0.1f, hitDist + BlastRand.Range(-0.3f, 0.3f));
								dist = distAdjust;
							}
						}

						if (projectile != null)
                        {
							FireShots(f, fdef, spawnPos, distAdjust, ang, projectile);
							// A projectile replaces the fleck; nothing visual is made for this
							// spawn.
							goto NextIter;
                        }
                    }

					//Orbit control
					float omega = 0f, anchor = 0f;
					bool center = true;
					float orbitRMin = 0f, orbitRMax = 0f;
					if (f.orbit != null)
                    {

						(omega, anchor) = f.orbit.GetBent(beatTick);
						center = f.orbit.orbitCenter;
						orbitRMin = f.orbit.radiusBand.min;
						orbitRMax = f.orbit.radiusBand.max;
					}

					//Recoil after Fleck is created
					float recoilChanceActual = hasSpeed ? recoilChance : 0f;

					// Raw angle, pre-transpose
					MakeFleck(dist, fdef, f, ang, spawnPos, ellipseCenter, center, orbitRMin, orbitRMax, omega, anchor, currAngle - ang,
						recoilChanceActual);
					
				NextIter:
					i++;
				}
			}

			// Add any new sounds
			var sounds = rDef.soundInstructions;
			int scount  = sounds.Count;
			for (int k = 0; k < scount; k++)
            {
				var s = sounds[k];
				if (beatTick == s.startTick) s.soundDef.PlayOneShot(MakeSoundInfo(s, s.attachToLauncher));
			}

			tick++;
		}
		public void Kill()
        {
			IsDestroyed = true;
		}

		// ---------------------------------------------------------------

		// Visuals

		internal void MakeFleck(float dist, FleckDef fdef, FleckInstruction f, float angle, Vector3 spawnPos, Vector2 ellipseCenter,
			bool orbitCenter, float orbitRMin, float orbitRMax,
			float omega = 0f, float anchor = 0f, float angler = 0, float recoilChance = 0f)
        {

			var visuals = f.visuals;

			//Size
			float fsize = visuals.scale.min > 0f ? BlastRand.Range(visuals.scale.min, visuals.scale.max) : visuals.scale.max;

			if (BlastSet.timeSkip)
            {
				TimeSpeed time = Find.TickManager.CurTimeSpeed;
				fsize = time switch
				{
					TimeSpeed.Fast => fsize * 1.2f,
					TimeSpeed.Superfast => fsize * 1.4f,
					TimeSpeed.Ultrafast => fsize * 1.6f,
					_ => fsize
				};
			}
				
			//Time
			float flightSpeed = 0f;
			float flightTime = 0f;
			float solidTime = 0f;
			
			if (dist != 0f)
            {
				//Projectile
				float maxSpeed = f.physics.matchProjectile && projSped > 0f ? projSped : f.physics.speed.max;
				float minSpeed = f.physics.matchProjectile && projSped > 0f ? projSped : f.physics.speed.min > 0f ? f.physics.speed.min : maxSpeed;

				flightSpeed = BlastRand.Range(minSpeed, maxSpeed);
				float distAdjust = dist;
				// Non-projectile flecks end 0.3 to 0.7 tiles (times scale) early so they stop
				// short of where they were aimed.
				if (!f.physics.matchProjectile) distAdjust = Mathf.Max(0f, distAdjust - BlastRand.Range(0.3f, 0.7f) * scale); // Shorten the visuals a bit

				//Calc time
				flightTime = flightSpeed != 0 ? distAdjust / flightSpeed : 0f;
				
				// Fade times come out of the flight time, and solid time never goes below zero.
				solidTime += Mathf.Max(0f, flightTime - fdef.fadeInTime - fdef.fadeOutTime);

            }
			else
            {
				solidTime += fdef.solidTime;
            }

			solidTime += f.extraLifeTicks;


			var fdata = new FleckCreationData
			{
				def = fdef,
				spawnPosition = spawnPos,
				ageTicksOverride = -1,
				scale = fsize,
				velocitySpeed = flightSpeed,
				velocityAngle = angle,
				rotationRate = BlastRand.Range(f.physics.rotation.min, f.physics.rotation.max),
				rotation = f.physics.rotation.min != f.physics.rotation.max ? BlastRand.Range(0f, 360f) : angle,
				airTimeLeft = flightTime,
				solidTimeOverride = solidTime,
				//Color
				instanceColor = new Color(1f, 1f, 1f, 1f),
				orbitSpeed = omega,
				orbitSnapStrength = anchor
			};

			var payload = new ForgedFleckPayload
			{
				angler = angler,
				recoilChance = recoilChance,
				burner = f.physics.burnRate,
				collision = f.physics.collision,

				jitterCurve = f.orbit != null && f.orbit.doRandom,
				randomPhase = BlastRand.Range(0f, 360f),

				ellipseCenter = ellipseCenter,
				orbitCenter = orbitCenter,
				orbitRing = f.orbit != null && Mathf.Abs(omega) > 0.0001f,
				orbitRadiusMin = orbitRMin,
				orbitRadiusMax = orbitRMax,

				orbitOmegaDeg = omega,
				orbitRadiusDrift = f.orbit?.radiusDrift ?? 0f,
				orbitDriftSpeed = f.orbit?.driftSpeed ?? 0f,
				orbitRadialRate = f.orbit?.radialRate ?? 0f,
				orbitRadiusBias = f.orbit?.radiusBias ?? 1f,
				hasLight = f.absorbsLight && actMan != null ? actMan.hasSunlight ? 2 : 1 : 0,
				sunDir = actMan?.sundir ?? default
			};

			// Color

			int clist = visuals.colors.Count;


			// The instruction must list at least one color.
			Color c = visuals.colors[0];
			if (f.isFlicker)
            {
				//Override based on the emitter
				var flickerColor = emitter?.FlickerPalette.RandomElement() ?? Color.white;
				// An opaque first color means none was set, so flickers fall back to a faint 0.02
				// alpha.
				float alpha = visuals.colors[0].a != 1f ? visuals.colors[0].a : 0.02f;
				// Each step of the contrast setting above 1 adds 0.01 alpha.
				alpha += (BlastSet.FlickerContr - 1f) * 0.01f;
				fdata.instanceColor = new Color(flickerColor.r, flickerColor.g, flickerColor.b, alpha);

			}
			else if (f.absorbsLight)
            {
				Color ambient = actMan?.AmbientPalette.RandomElement() ?? Color.white;
				fdata.instanceColor = BlastColor.Multiply(ambient, visuals.colors[0]);
            }
			else
			{
				Color col = Color.white;
				if (clist == 1)
				{
					col = visuals.colors[0];
				}
				else if (clist >= 2) // >2 is deprecated
				{
					bool burst = f.spawner.burstTickInterval.min != f.spawner.burstTickInterval.max;
					// Randomly timed bursts take their color from the tick, so every fleck in one
					// burst shares the same color.
					float roll = burst ? (Mathf.Abs(tick * 16807) % 1000) / 1000f : BlastRand.Unit();
					float mix = burst ? (Mathf.Abs(tick * 48271) % 1000) / 1000f : BlastRand.Unit();

					// Div
					int idx = (int)(roll * clist);
					// The first two colors blend; any further color is picked as is.
					if (idx < 2)
					{
						col = Color.Lerp(visuals.colors[0], visuals.colors[1], mix);
					}
					else
					{
						col = visuals.colors[idx];
					}
				}
				fdata.instanceColor = col;
			}



			FleckManExtension.CreateForgedFleck(map.flecks, fdata, in payload);

			return;
		}
		// Sounds

		private SoundInfo MakeSoundInfo(SoundInstruction s, bool follow)
		{
			var target = (follow && launcher != null && launcher.Spawned)
				? new TargetInfo(launcher.Position, map)
				: new TargetInfo(new IntVec3(origin), map);

			var info = SoundInfo.InMap(target);
			// Pitch never drops below 0.05 and volume never below zero; an unset random range
			// leaves the factor at 1.
			info.pitchFactor = Mathf.Max(0.05f, s.pitch * ((s.pitchRand == default) ? 1f : s.pitchRand.RandomInRange));
			info.volumeFactor = Mathf.Max(0f, s.volume * ((s.volumeRand == default) ? 1f : s.volumeRand.RandomInRange));
			return info;
		}

		//Projectiles
		public void FireShots(FleckInstruction f, FleckDef fdef, Vector3 start, float range, float angle, ThingDef projectile)
        {

			// Shots shorter than one tile are never fired.
			if (map == null || range < 1f) return;
			var c = start.ToIntVec3();
			if (!c.InBounds(map)) return;

			var proj = GenSpawn.Spawn(projectile, start.ToIntVec3(), map);
			// A def that does not spawn a Projectile is destroyed right away.
			if (proj is not Projectile p) { proj.Destroy(); return; }

			Vector2 dir = BlastTrig.UnitDir(angle);
			Vector3 dest = start + new Vector3(dir.x, 0f, dir.y) * range;

			IntVec3 destC = dest.ToIntVec3();
			// Targets past the edge are pulled back inside the map.
			if (!destC.InBounds(map)) destC = destC.ClampInsideMap(map);

			LocalTargetInfo target = new LocalTargetInfo(destC);

			var flags = ProjectileHitFlags.IntendedTarget | ProjectileHitFlags.NonTargetPawns | ProjectileHitFlags.NonTargetWorld;

			p.Launch(launcher, start, target, target, flags, false);
        }
	}

}
