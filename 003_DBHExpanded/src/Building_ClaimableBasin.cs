/*
 * Draws a pulsing missing-pipes overlay on a player-owned basin whose pipe is broken, and logs the
 * basin's label each time the overlay draws.
 */
using DubsBadHygiene;
using DBH_Expanded;
using RimWorld;
using UnityEngine;
using Verse;

namespace DBH_Expanded
{
	public class Building_ClaimableBasin: Building_basin
	{
		public override void Draw()
		{
			if (DrawBrokenPipe && (Faction != null) && (Faction == Faction.OfPlayer))
			{
				if ((pipe != null) && (brokenPipe == true))
				{
					// A blockage comp that reports blocked hides the overlay, and a basin with no
					// blockage comp counts as unblocked.
					if (((blockageComp == null) || (blockageComp.blocked == false)))
					{
						Log.Message("Building_AssignableFixture_Postfix was applied" + Label);
						DubsBadHygiene.DubUtils.RenderPulsingOverlay(this, DubsBadHygiene.GraphicsCache.MissingPipes, DrawPos, MeshPool.plane08, Quaternion.identity);
					}
				}
			}
		}
	}
}
