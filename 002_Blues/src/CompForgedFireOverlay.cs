/*
 * Shows a fire effect on a burning Fire. The runner is stopped unless the fire is spawned, wild
 * effects are enabled and map fire danger is below the setting. Otherwise a runner is recreated if
 * missing or destroyed, and it is scaled by the fire's size.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace Blues
{
    public class CompForgedFireOverlay : CompForgedEmitter
	{
		// Fire overlay for an actual fire

		internal Fire fire => parent as Fire;
		internal float danger => parent.Map.fireWatcher.FireDanger;
		protected override bool CheckStatus()
		{
			if (!CanFireUp())
			{
				StopRunner();
				return false;
			}

			if (activeRunner == null || activeRunner.IsDestroyed)
			{
				activeRunner = EffectRunner.CreateAttached(parent, Props.effectDef);
			}
			activeRunner.scale = fire.fireSize;
			return true;
		}
		protected override bool CanFireUp()
		{
			return fire != null && fire.Spawned && BlastSet.doWild && danger < BlastSet.Dang;
		}
		public override string CompInspectStringExtra()
		{
			// The text appears only with the debug setting on.
			if (fire == null || !fire.Spawned || !BlastSet.fireDebug) return null;
			return
				$"Forge Fire Size: {fire.fireSize.ToString("F2")}\n" +
				$"Map Fire Danger: {parent.Map.fireWatcher.FireDanger.ToString("F1")}";
		}
	}
}
