/*
 * Defs loaded from XML: BlastMatchDef groups projectile, damage and effect defs, and SingleTakeDef
 * describes one effect as lists of fleck and sound instructions. After references resolve,
 * SingleTakeDef drops null or unusable instructions and resolves each fleck instruction. It
 * records whether any instruction flickers or absorbs light. It also caches the longest active
 * tick, the longest tick among instructions with a projectile, and the widest range.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;
using RimWorld;

namespace Blues
{
	public class BlastMatchDef : Def
	{
		public List<ThingDef> projectileDefs;
		public List<DamageDef> damageDefs;
		public List<SingleTakeDef> effectDefs;
	}

	public class SingleTakeDef : Def
	{
		public int Duration => cachedDuration;
		public int ProjectileDuration => cachedProjDuration;
		public float Range => cachedRange;

		public List<FleckInstruction> fleckInstructions;
		public List<SoundInstruction> soundInstructions;

		[Unsaved(false)]
		public bool HasFlicker = false;

		[Unsaved(false)]
		public bool HasLight = false;

		public bool blindingBright = false;

		[Unsaved(false)]
		private int cachedDuration = -1;

		[Unsaved(false)]
		private int cachedProjDuration = -1;

		[Unsaved(false)]
		private float cachedRange = -1f;

		public override void ResolveReferences()
		{
			base.ResolveReferences();

			fleckInstructions ??= new List<FleckInstruction>();
			soundInstructions ??= new List<SoundInstruction>();

			if (fleckInstructions != null)
			{
				// Walks backward so RemoveAt does not shift entries that have not been visited
				// yet.
				for (int i = fleckInstructions.Count - 1; i >= 0; i--)
				{
					var inst = fleckInstructions[i];
					if (inst == null)
					{
						fleckInstructions.RemoveAt(i);
						continue;
					}

					// Resolve runs first so that its pruning of null fleck defs happens before the
					// emptiness check below.
					inst.Resolve();

					if (inst.isFlicker) HasFlicker = true;
					if (inst.absorbsLight) HasLight = true;

					if (inst.fleckDefs == null || inst.fleckDefs.Count == 0)
					{
						Log.Warning($"[Forge] Removed invalid FleckInstruction in {defName}.");
						fleckInstructions.RemoveAt(i);
					}
				}
			}

			if (soundInstructions != null)
			{
				for (int i = soundInstructions.Count - 1; i >= 0; i--)
				{
					var inst = soundInstructions[i];
					if (inst == null || inst.soundDef == null)
					{
						Log.Warning($"[Forge] Removed invalid SoundInstruction in {defName}.");
						soundInstructions.RemoveAt(i);
					}
				}
			}

			float maxFleckRange = 0f;
			int maxDur = 0;
			int maxProj = 0;

			if (fleckInstructions != null)
			{
				foreach (var inst in fleckInstructions)
				{
					// Two instructions with ActiveTicks max 40 and 90, where only the first has a
					// projectile, give Duration 90 and ProjectileDuration 40.
					int end = inst.ActiveTicks.max;
					if (inst.physics.range.max > maxFleckRange) maxFleckRange = inst.physics.range.max;
					if (end > maxDur) maxDur = end;
					if (end > maxProj && inst.physics.projectile != null) maxProj = end;
				}
			}

			// These caches stay at -1 until ResolveReferences runs; after that, an empty
			// instruction list gives 0 for all three.
			cachedRange = maxFleckRange;
			cachedDuration = maxDur;
			cachedProjDuration = maxProj;
		}
	}
}
