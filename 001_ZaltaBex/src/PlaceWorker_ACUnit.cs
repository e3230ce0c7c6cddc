/*
 * Validates and previews placement for the two-sided cooler, finding two cold-side and two
 * hot-side cells by the same rotation rule the building uses. Placement is refused with the
 * translated ACUnit message when any of those cells is impassable. It is also refused when the
 * first building or blueprint on a cell is a frame or blueprint for something impassable. The
 * ghost outlines both cell pairs and, when one side is an indoor room, that room's cells. GetFirst
 * supplies the thing checked on each cell.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace ZaltaBex
{
	internal class PlaceWorker_ACUnit : PlaceWorker
	{
		public override AcceptanceReport AllowsPlacing(BuildableDef def, IntVec3 center, Rot4 rot, Map map,
			Thing thingToIgnore = null, Thing thing = null)
		{
			// Example with rot East at (10,0,10): the cold cells are (9,0,10) and (9,0,9), and the
			// hot cells are (11,0,10) and (11,0,9).
			var coldCell = center + IntVec3.South.RotatedBy(rot);
			var secondColdCell = coldCell;
			if (rot == Rot4.East)
			{
				secondColdCell = new IntVec3(coldCell.x, coldCell.y, coldCell.z - 1);
			}
			else if (rot == Rot4.West)
			{
				secondColdCell = new IntVec3(coldCell.x, coldCell.y, coldCell.z + 1);
			}
			else if (rot == Rot4.North)
			{
				secondColdCell = new IntVec3(coldCell.x + 1, coldCell.y, coldCell.z);
			}
			else if (rot == Rot4.South)
			{
				secondColdCell = new IntVec3(coldCell.x - 1, coldCell.y, coldCell.z);
			}

			var hotCell = center + IntVec3.North.RotatedBy(rot);
			var secondHotCell = hotCell;
			if (rot == Rot4.East)
			{
				secondHotCell = new IntVec3(hotCell.x, hotCell.y, hotCell.z - 1);
			}
			else if (rot == Rot4.West)
			{
				secondHotCell = new IntVec3(hotCell.x, hotCell.y, hotCell.z + 1);
			}
			else if (rot == Rot4.North)
			{
				secondHotCell = new IntVec3(hotCell.x + 1, hotCell.y, hotCell.z);
			}
			else if (rot == Rot4.South)
			{
				secondHotCell = new IntVec3(hotCell.x - 1, hotCell.y, hotCell.z);
			}

			AcceptanceReport result;
			// Anything already impassable on any of the four cells rejects the spot outright.
			if (!coldCell.Impassable(map) && !hotCell.Impassable(map) && !secondColdCell.Impassable(map) &&
			    !secondHotCell.Impassable(map))
			{
				// Frames are judged by the def they will become, so an impassable structure still
				// under construction also blocks placement.
				var coldFrame = GetFirst(coldCell, map) as Frame;
				var hotFrame = GetFirst(hotCell, map) as Frame;
				var secondColdFrame = GetFirst(secondColdCell, map) as Frame;
				var secondHotFrame = GetFirst(secondHotCell, map) as Frame;
				if ((coldFrame != null && coldFrame.def.entityDefToBuild != null &&
				     coldFrame.def.entityDefToBuild.passability == Traversability.Impassable) ||
				    (hotFrame != null && hotFrame.def.entityDefToBuild != null &&
				     hotFrame.def.entityDefToBuild.passability == Traversability.Impassable) ||
				    (secondColdFrame != null && secondColdFrame.def.entityDefToBuild != null &&
				     secondColdFrame.def.entityDefToBuild.passability == Traversability.Impassable) || (secondHotFrame != null &&
					secondHotFrame.def.entityDefToBuild != null &&
					secondHotFrame.def.entityDefToBuild.passability == Traversability.Impassable))
				{
					result = "ACUnit".Translate();
				}
				else
				{
					// GetFirst is called again and returns the same thing per cell, so each cell
					// can match as a frame or as a blueprint, never both.
					var coldBlueprint = GetFirst(coldCell, map) as Blueprint;
					var hotBlueprint = GetFirst(hotCell, map) as Blueprint;
					var secondColdBlueprint = GetFirst(secondColdCell, map) as Blueprint;
					var secondHotBlueprint = GetFirst(secondHotCell, map) as Blueprint;
					if ((coldBlueprint != null && coldBlueprint.def.entityDefToBuild != null &&
					     coldBlueprint.def.entityDefToBuild.passability == Traversability.Impassable) ||
					    (hotBlueprint != null && hotBlueprint.def.entityDefToBuild != null &&
					     hotBlueprint.def.entityDefToBuild.passability == Traversability.Impassable) ||
					    (secondColdBlueprint != null && secondColdBlueprint.def.entityDefToBuild != null &&
					     secondColdBlueprint.def.entityDefToBuild.passability == Traversability.Impassable) || (secondHotBlueprint != null &&
						secondHotBlueprint.def.entityDefToBuild != null &&
						secondHotBlueprint.def.entityDefToBuild.passability == Traversability.Impassable))
					{
						result = "ACUnit".Translate();
					}
					else
					{
						// The true value converts to an accepted report.
						result = true;
					}
				}
			}
			else
			{
				result = "ACUnit".Translate();
			}

			return result;
		}

		public override void DrawGhost(ThingDef def, IntVec3 center, Rot4 rot, Color ghostCol, Thing thing = null)
		{
			// Room lookups use the map currently on screen.
			var currentMap = Find.CurrentMap;
			var coldCell = center + IntVec3.South.RotatedBy(rot);
			var secondColdCell = coldCell;
			if (rot == Rot4.East)
			{
				secondColdCell = new IntVec3(coldCell.x, coldCell.y, coldCell.z - 1);
			}
			else if (rot == Rot4.West)
			{
				secondColdCell = new IntVec3(coldCell.x, coldCell.y, coldCell.z + 1);
			}
			else if (rot == Rot4.North)
			{
				secondColdCell = new IntVec3(coldCell.x + 1, coldCell.y, coldCell.z);
			}
			else if (rot == Rot4.South)
			{
				secondColdCell = new IntVec3(coldCell.x - 1, coldCell.y, coldCell.z);
			}

			var hotCell = center + IntVec3.North.RotatedBy(rot);
			var secondHotCell = hotCell;
			if (rot == Rot4.East)
			{
				secondHotCell = new IntVec3(hotCell.x, hotCell.y, hotCell.z - 1);
			}
			else if (rot == Rot4.West)
			{
				secondHotCell = new IntVec3(hotCell.x, hotCell.y, hotCell.z + 1);
			}
			else if (rot == Rot4.North)
			{
				secondHotCell = new IntVec3(hotCell.x + 1, hotCell.y, hotCell.z);
			}
			else if (rot == Rot4.South)
			{
				secondHotCell = new IntVec3(hotCell.x - 1, hotCell.y, hotCell.z);
			}

			GenDraw.DrawFieldEdges(
				new List<IntVec3>
				{
					coldCell,
					secondColdCell
				}, GenTemperature.ColorSpotCold);
			GenDraw.DrawFieldEdges(
				new List<IntVec3>
				{
					hotCell,
					secondHotCell
				}, new Color(0.9f, 0.9f, 0.9f, 0.5f));
			// When both sides share one indoor room, that room is outlined in the cold colour.
			// Otherwise an indoor hot room gets the pale colour, and an indoor cold room is
			// outlined only when the hot side is outdoors. Nothing is drawn if either room is
			// null.
			var hotRoom = hotCell.GetRoom(currentMap);
			var coldRoom = coldCell.GetRoom(currentMap);
			if (hotRoom != null && coldRoom != null)
			{
				if (hotRoom == coldRoom && !hotRoom.UsesOutdoorTemperature)
				{
					GenDraw.DrawFieldEdges(hotRoom.Cells.ToList(), GenTemperature.ColorRoomCold);
				}
				else if (!hotRoom.UsesOutdoorTemperature)
				{
					GenDraw.DrawFieldEdges(hotRoom.Cells.ToList(), new Color(0.9f, 0.9f, 0.9f, 0.5f));
				}
				else if (!coldRoom.UsesOutdoorTemperature)
				{
					GenDraw.DrawFieldEdges(coldRoom.Cells.ToList(), GenTemperature.ColorRoomCold);
				}
			}
		}

		/// <summary>
		/// Returns the first blueprint or building in the cell's thing list, or null; anything else
		/// on the cell, such as pawns or items, is passed over.
		/// </summary>
		private Thing GetFirst(IntVec3 c, Map map)
		{
			var thingList = c.GetThingList(map);
			for (var i = 0; i < thingList.Count; i++)
			{
				var thing = thingList[i];
				if (thing != null && (thing is Blueprint || thing is Building))
				{
					return thing;
				}
			}

			return null;
		}
	}
}
