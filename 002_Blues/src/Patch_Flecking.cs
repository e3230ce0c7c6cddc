/*
 * Harmony patches plus a fleck system for forged effects. A fire's tick also ticks its
 * CompForgedFireOverlay. In wild mode, fires on maps below the configured fire danger skip flicker
 * drawing and smoke. CreateForgedFleck hands a payload to FleckSystemForged through thread-static
 * fields set just before CreateFleck.
 */
using System;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace Blues
{
	[HarmonyPatch(typeof(Fire), "Tick")]
	public static class Patch_Fire_Tick
	{
		public static void Postfix(Fire __instance)
		{
			__instance.GetComp<CompForgedFireOverlay>()?.CompTick();
		}
	}

	[HarmonyPatch(typeof(Graphic_Flicker), "DrawWorker")]
	public static class Patch_Graphic_Flicker_DrawWorker
	{
		public static bool Prefix(Thing thing)
		{
			// Returning false skips the original draw.
			if (BlastSet.doWild && thing is Fire fire && fire.Spawned && fire.Map.fireWatcher.FireDanger < BlastSet.Dang)
				return false;
			return true;
		}
	}

	[HarmonyPatch(typeof(Fire), "SpawnSmokeParticles")]
	public static class Patch_Fire_SpawnSmokeParticles
	{
		public static bool Prefix(Fire __instance)
		{
			if (BlastSet.vanillaEffects)
				return true;

			// The nullable comparison is false when Map is null, so such a fire keeps its smoke.
			if (BlastSet.doWild && __instance.Map?.fireWatcher.FireDanger < BlastSet.Dang)
				return false;
			return true;
		}
	}

	public static class FleckManExtension
	{
		public static void CreateForgedFleck(this FleckManager manager, FleckCreationData data, in ForgedFleckPayload payload)
		{
			// Only defs that use this system receive the payload; others go straight to
			// CreateFleck.
			if (data.def?.fleckSystemClass == typeof(FleckSystemForged))
			{
				if (BlastSet.debug && FleckSystemForged.HasPayload)
				{
					Log.Warning("[Forge] Forged fleck payload overwritten before consumption.");
				}
				FleckSystemForged.Box = payload;
				FleckSystemForged.HasPayload = true;
			}

			manager.CreateFleck(data);
		}
	}

	public class FleckSystemForged : FleckSystemBase<FleckForged>
	{
		/// <summary>
		/// Being ThreadStatic keeps each thread's hand-off separate.
		/// </summary>
		[ThreadStatic]
		public static bool HasPayload;

		[ThreadStatic]
		public static ForgedFleckPayload Box;

		public FleckSystemForged(FleckManager parent) : base(parent) { }
	}
}
