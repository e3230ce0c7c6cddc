/*
 * Draws a player-owned bath in three layers. First comes a pulsing missing-pipes overlay when the
 * pipe is broken and not blocked. Next, if the bath holds water, a water layer whose opacity
 * follows the water level, under a tinted rim texture. Last comes the occupant pawn.
 */
using Verse;
using RimWorld;
using DBH_Expanded;
using UnityEngine;

namespace DBH_Expanded
{
	public class Building_ClaimableBath : DubsBadHygiene.Building_bath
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
							DubsBadHygiene.DubUtils.RenderPulsingOverlay(this, DubsBadHygiene.GraphicsCache.MissingPipes, DrawPos, MeshPool.plane08,	Quaternion.identity);
						}
				}
			}

			// The water and rim textures are found by adding "Water" and "Over" to the bath's own
			// texture path, each at a 2 by 3 size.
			if (waterLevel > 0f)
			{
				string path = Graphic?.path;
				string waterPath = path + "Water";
				string overPath = path + "Over";
				Graphic waterGraphic = GraphicDatabase.Get<Graphic_Multi>(waterPath, ShaderDatabase.Transparent, new Vector2(2f, 3f), Color.white);
				Graphic overGraphic = GraphicDatabase.Get<Graphic_Multi>(overPath, ShaderDatabase.CutoutComplex, new Vector2(2f, 3f), Color.white);
				var drawPos = DrawPos;
				drawPos.y += WaterOffset;
				var rot = QuatFromRot(Rotation);
				var color = Color.white;
				// Opacity follows the fill level: a waterLevel of 0.5 gives a half-transparent
				// water layer.
				color.a *= waterLevel;
				var mat = waterGraphic.MatAt(Rotation, null);
				// A new material is fetched only when the tint differs from the cached one, which
				// happens whenever waterLevel is below 1.
				if (color != mat.color)
				{
					mat = MaterialPool.MatFrom((Texture2D) mat.mainTexture, ShaderDatabase.Transparent, color);
				}
				var coloredOverGraphic = overGraphic.GetColoredVersion(Graphic.Shader, DrawColor, DrawColorTwo);
				Graphics.DrawMesh(coloredOverGraphic.MeshAt(Rotation), drawPos, rot, coloredOverGraphic.MatAt(Rotation), 0);
				// Lowering y by 0.01 puts the water mesh just beneath the rim graphic, so the rim
				// draws over it.
				drawPos.y -= 0.01f;
				Graphics.DrawMesh(waterGraphic.MeshAt(Rotation), drawPos, rot, mat, 0);
			}

			if (occupant != null)
			{
				DubsBadHygiene.DubUtils.RenderPawnWithY(occupant, DrawPos, 0f);
			}

		}

	}

}
