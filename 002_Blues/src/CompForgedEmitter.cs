/*
 * Thing component that keeps one attached EffectRunner alive on its parent while the parent is
 * spawned and any fuel, switch or power comps allow it. CheckStatus runs at spawn and on every 8th
 * hash-interval tick. It creates a runner when none is live, pushes the current scale to it, and
 * rebuilds FlickerPalette when the glow colour changes. The runner itself ticks on every CompTick.
 * Gizmos let the player swap in any SingleTakeDef, and in god mode toggle flicker globally or
 * reload the defs.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using UnityEngine;
using System.Linq;
using RimWorld.Planet;

namespace Blues
{
	public class CompForgedEmitter : ThingComp
	{
		/// <summary>
		/// Emitters are added in PostSpawnSetup and removed in PostDeSpawn.
		/// </summary>
		public static HashSet<CompForgedEmitter> ActiveEmitters = new HashSet<CompForgedEmitter>();
		public readonly Color[] FlickerPalette = new Color[5];
		public CompProperties_ForgeEmitter Props;

		private CompRefuelable refuelable;
		private CompFlickable flickable;
		private CompPowerTrader power;

		protected virtual SingleTakeDef EffectDef => Props?.effectDef;
		protected virtual float Scale => Props.scale;

		protected CompGlower glower;
		protected ColorInt lastGlowColor;
		protected EffectRunner activeRunner;

		public override void PostSpawnSetup(bool respawningAfterLoad)
		{
			base.PostSpawnSetup(respawningAfterLoad);
			ActiveEmitters.Add(this);

			refuelable = parent.TryGetComp<CompRefuelable>();
			flickable = parent.TryGetComp<CompFlickable>();
			power = parent.TryGetComp<CompPowerTrader>();
			glower = parent.GetComp<CompGlower>();
			// Props is set before CheckStatus, which reads EffectDef and Scale through it.
			Props = (CompProperties_ForgeEmitter)props;

			CheckStatus();
		}

		public override void CompTick()
		{
			activeRunner?.Tick();

			if (parent.IsHashIntervalTick(8))
				CheckStatus();
		}

		protected virtual bool CheckStatus()
		{
			if (parent.Map == null || !parent.Spawned || !CanFireUp())
			{
				StopRunner();
				return false;
			}

			// A runner that reports IsDestroyed is replaced at the next status check, at most 8
			// ticks later.
			if (activeRunner == null || activeRunner.IsDestroyed)
			{
				activeRunner = EffectRunner.CreateAttached(parent, EffectDef);
			}

			if (activeRunner != null)
			{
				activeRunner.scale = Scale;

				// Comparing with lastGlowColor limits the palette rebuild, which draws fresh
				// random values, to real colour changes.
				if (glower != null && glower.Glows && glower.GlowColor != lastGlowColor)
				{
					UpdateColorPalette();
					lastGlowColor = glower.GlowColor;
				}
			}
			return true;
		}

		protected virtual bool CanFireUp()
		{
			// A missing comp yields null, which is not equal to false, so only a present comp
			// reporting no fuel, switched off or unpowered blocks firing.
			if (refuelable?.HasFuel == false) return false;
			if (flickable?.SwitchIsOn == false) return false;
			if (power?.PowerOn == false) return false;
			if (parent is Fire fire && fire.Destroyed) return false;
			return true;
		}

		/// <summary>
		/// Kills the runner only if it is still live, and clears the reference either way.
		/// </summary>
		protected void StopRunner(Map map = null)
		{
			if (activeRunner != null && !activeRunner.IsDestroyed)
			{
				activeRunner.Kill();
			}
			activeRunner = null;
		}

		public override void PostDeSpawn(Map map, DestroyMode mode = DestroyMode.Vanish)
		{
			StopRunner(map);
			ActiveEmitters.Remove(this);
			base.PostDeSpawn(map); 
		}

		public void RestartRunner()
		{
			StopRunner(parent.Map);
			CheckStatus();
		}

		public void UpdateColorPalette()
		{
			Color.RGBToHSV(glower.GlowColor.ToColor, out float h, out float s, out float v);
			float hRange = 0.18f * BlastSet.FlickerContr;
			float sBoost = 0.5f * BlastSet.FlickerContr;
			float vJitter = 0.2f * BlastSet.FlickerContr;

			for (int i = 0; i < FlickerPalette.Length; i++)
			{
				// With five entries t runs -1, -0.5, 0, 0.5, 1, spreading hue evenly up to hRange
				// either side of the glow hue.
				float t = (float)i / (FlickerPalette.Length - 1) * 2f - 1f; // [-1, 1]
				// Repeat wraps hue into [0,1), so 0.95 plus 0.1 becomes 0.05.
				float newH = Mathf.Repeat(h + t * hRange, 1f);
				float newS = Mathf.Clamp01(s + sBoost);
				float newV = Mathf.Clamp01(v + BlastRand.Sym() * vJitter);

				FlickerPalette[i] = Color.HSVToRGB(newH, newS, newV);
			}
		}

		private void ShowEffectMenu()
		{
			List<FloatMenuOption> options = new List<FloatMenuOption>();

			foreach (var def in DefDatabase<SingleTakeDef>.AllDefs)
			{
				options.Add(new FloatMenuOption(def.defName, () =>
				{
					var manager = parent.Map.GetComponent<ActionManager>();
					// Kills any managed effect already started at this cell so it does not keep
					// running alongside the newly chosen one.
					var existing = manager?.runningEffects?
									   .FirstOrDefault(effect => effect.originCell == parent.Position);
					existing?.Kill();
					EffectRunner.Create(parent, def);
				}));
			}

			if (options.Count > 0)
			{
				Find.WindowStack.Add(new FloatMenu(options));
			}
		}

		public override IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			foreach (Gizmo gizmo in base.CompGetGizmosExtra())
				yield return gizmo;

			if (DefDatabase<SingleTakeDef>.AllDefs.Any())
			{
				yield return new Command_Action
				{
					defaultLabel = "Cycle Effects",
					defaultDesc = "Display a different effect on this thing.",
					icon = BlastTex.TO_Cog,
					action = ShowEffectMenu
				};
			}
			if (DebugSettings.godMode)
			{
				yield return new Command_Action
				{
					defaultLabel = "Toggle flicker",
					defaultDesc = "Toggle flicker effects.\nAll current flicker effects are \n" + (BlastSet.flicker ? "ON" : "OFF"),
					icon = TexCommand.Attack,
					action = delegate
					{
						BlastSet.flicker = !BlastSet.flicker;
						// The toggled value is written to mod settings straight away.
						LoadedModManager.GetMod<Forge>().WriteSettings();
					}
				};
				yield return new Command_Action
				{
					defaultLabel = "Reload Defs",
					icon = TexCommand.ForbidOff,
					action = delegate
					{
						DefReloader.ReloadBlastDefs();
						Messages.Message("Forge defs reloaded", MessageTypeDefOf.TaskCompletion, false);
					}
				};
			}
		}
	}
}
