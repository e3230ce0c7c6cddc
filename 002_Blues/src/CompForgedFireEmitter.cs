/*
 * Positions a fire effect on a rotatable thing and sizes it. The properties class supplies a draw
 * offset for each facing and a fire size. On each status check, the comp moves the effect runner's
 * origin to the parent's draw position plus the graphic offset and the facing offset, then sets
 * the runner's scale.
 */
using UnityEngine;
using Verse;

namespace Blues
{
    public class CompProperties_ForgedFireEmitter : CompProperties_ForgeEmitter
	{
		public Vector3 offset;
		public Vector3? offsetNorth;

		public Vector3? offsetSouth;

		public Vector3? offsetWest;

		public Vector3? offsetEast;
		public float fireSize = 1f;

		public CompProperties_ForgedFireEmitter()
		{
			compClass = typeof(CompForgedFireEmitter);
		}

		/// <summary>
		/// Rot4.AsInt runs 0 north, 1 east, 2 south, 3 west, and any side left unset falls back to
		/// the shared offset. For example, with only offsetNorth set, a south-facing thing uses
		/// offset.
		/// </summary>
		public Vector3 DrawOffsetForRot(Rot4 rot)
		{
			switch (rot.AsInt)
			{
				case 0:
					Vector3? north = offsetNorth;
					return north.HasValue ? north.GetValueOrDefault() : offset;
				case 1:
					Vector3? east = offsetEast;
					return east.HasValue ? east.GetValueOrDefault() : offset;
				case 2:
					Vector3? south = offsetSouth;
					return south.HasValue ? south.GetValueOrDefault() : offset;
				case 3:
					Vector3? west = offsetWest;
					return west.HasValue ? west.GetValueOrDefault() : offset;
				default:
					return offset;
			}
		}
	}
	public class CompForgedFireEmitter : CompForgedEmitter
	{
		private CompProperties_ForgedFireEmitter fireProps;

		protected override float Scale => fireProps.fireSize;

		public override void PostSpawnSetup(bool respawningAfterLoad)
		{
			// The cast is stored before the base setup runs, so fireProps is already set if that
			// setup reads Scale or CheckStatus.
			fireProps = (CompProperties_ForgedFireEmitter)props;
			base.PostSpawnSetup(respawningAfterLoad);
		}

		protected override bool CheckStatus()
		{
			if (!base.CheckStatus()) return false;
			if (activeRunner == null) return false;

			Vector3 drawPos = parent.DrawPos;
			drawPos.y += 0.03658537f;
			Vector3 graphicOffset = parent.def.graphicData != null ? parent.def.graphicData.DrawOffsetForRot(parent.Rotation) : Vector3.zero;
			Vector3 propsOffset = fireProps.DrawOffsetForRot(parent.Rotation);

			if (graphicOffset != Vector3.zero)
            {
				// A facing offset that nearly matches the graphic offset would shift the fire
				// twice, so that axis is dropped. For example, graphic x 0.5 and props x 0.52 give
				// a total x of 0.5.
				if (Mathf.Abs(propsOffset.x - graphicOffset.x) < 0.05f) propsOffset.x = 0f;
				if (Mathf.Abs(propsOffset.z - graphicOffset.z) < 0.05f) propsOffset.z = 0f;
			}

			drawPos += graphicOffset + propsOffset;

			// This lowers only the exact default size.
			if (fireProps.fireSize == 1f)
            {
				drawPos.z -= 0.1f;

			}

			// Small fires shrink further and others grow: 0.5 gives 0.2, 1 gives 1.3, 2 gives 2.6.
			activeRunner.scale = fireProps.fireSize < 1f ? fireProps.fireSize * 0.4f : fireProps.fireSize * 1.3f;

			activeRunner.ResetOrigin(drawPos);

			return true;
		}
		public override System.Collections.Generic.IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			yield break;
		}
	}
}
