/*
 * Describes one fleck stream in an effect: the defs to spawn, an active tick window, an optional
 * behaviour, and nested spawn, physics and visual settings. Resolve prunes null defs, normalises
 * the window and resolves the nested settings. It also caches the orbit behaviour and whether the
 * behaviour modifies rotation.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace Blues
{
	public class FleckInstruction
	{
		public List<FleckDef> fleckDefs;
		public EffectBehavior behavior;

		public float extraLifeTicks = 0f;
		public bool isFlicker = false;
		public bool requireLOS = false;
		public bool absorbsLight = false;
		public bool isFlash = false;

		public IntRange ActiveTicks = default;

		public VisualProperties visuals = new VisualProperties();
		public SpawnProperties spawner = new SpawnProperties();
		public PhysicsProperties physics = new PhysicsProperties();

		[Unsaved(false)]
		private FleckDef cachedDef;

		[Unsaved(false)]
		internal DoOrbit orbit;

		[Unsaved(false)]
		internal bool modifiesRot;

		public FleckDef Def(int t)
		{
			if (cachedDef != null)
				return cachedDef;

			// A single def is cached on the first call; with several defs, a random one is drawn
			// on each call and nothing is cached.
			if (fleckDefs.Count == 1)
				return cachedDef = fleckDefs[0];

			return fleckDefs[(int)(BlastRand.Unit() * fleckDefs.Count)];
		}

		/// <summary>
		/// Flicker instructions are also gated by the global flicker setting.
		/// </summary>
		public bool CanFleck(int tick) => tick >= ActiveTicks.min && tick <= ActiveTicks.max && (!isFlicker || BlastSet.flicker);

		public void Resolve()
		{
			if (fleckDefs == null)
				return;

			fleckDefs.RemoveAll(fd => fd == null);

			if (ActiveTicks.min < 0) ActiveTicks.min = 0;
			// A window of -5 to -10 becomes 0 to 0.
			if (ActiveTicks.max < ActiveTicks.min) ActiveTicks.max = ActiveTicks.min;

			spawner.Resolve();
			physics.Resolve();
			visuals.Resolve();

			if (behavior is DoOrbit orbit)
			{
				orbit.Resolve();
				this.orbit = orbit;
			}
			modifiesRot = behavior != null && behavior.ModifiesRot;
		}
	}
}
