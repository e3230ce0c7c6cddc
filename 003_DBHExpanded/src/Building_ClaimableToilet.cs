/*
 * Draws a pulsing missing-pipes overlay over a player-owned toilet whose pipe is broken, unless
 * its blockage comp reports a blockage, and logs the label each time.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace DBH_Expanded
{
	public class Building_ClaimableToilet : DubsBadHygiene.Building_toilet
	{
		public override void Draw()
		{
			if (DrawBrokenPipe && (Faction != null) && (Faction == Faction.OfPlayer))
			{
				if ((pipe != null) && (brokenPipe == true))
				{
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
