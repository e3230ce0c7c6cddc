using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace ZaltaBex
{
	/// <summary>
	/// Placement rules and ghost for Building_ACUnit. The four cells must match the ones it cools
	/// and heats.
	/// </summary>
	internal class PlaceWorker_ACUnit : PlaceWorker
	{
		public override AcceptanceReport AllowsPlacing(BuildableDef def, IntVec3 center, Rot4 rot, Map map,
			Thing thingToIgnore = null, Thing thing = null)
		{
			// The cold pair is on the rotated south side and the hot pair on the rotated north
			// side. Each pair's second cell is one step along the rotated east axis.
			var intVec = center + IntVec3.South.RotatedBy(rot);
			var intVec1 = intVec;
			if (rot == Rot4.East)
			{
				intVec1 = new IntVec3(intVec.x, intVec.y, intVec.z - 1);
			}
			else if (rot == Rot4.West)
			{
				intVec1 = new IntVec3(intVec.x, intVec.y, intVec.z + 1);
			}
			else if (rot == Rot4.North)
			{
				intVec1 = new IntVec3(intVec.x + 1, intVec.y, intVec.z);
			}
			else if (rot == Rot4.South)
			{
				intVec1 = new IntVec3(intVec.x - 1, intVec.y, intVec.z);
			}

			var intVec2 = center + IntVec3.North.RotatedBy(rot);
			var intVec3 = intVec2;
			if (rot == Rot4.East)
			{
				intVec3 = new IntVec3(intVec2.x, intVec2.y, intVec2.z - 1);
			}
			else if (rot == Rot4.West)
			{
				intVec3 = new IntVec3(intVec2.x, intVec2.y, intVec2.z + 1);
			}
			else if (rot == Rot4.North)
			{
				intVec3 = new IntVec3(intVec2.x + 1, intVec2.y, intVec2.z);
			}
			else if (rot == Rot4.South)
			{
				intVec3 = new IntVec3(intVec2.x - 1, intVec2.y, intVec2.z);
			}

			AcceptanceReport result;
			// Placement is rejected if any of the four cells is impassable now.
			if (!intVec.Impassable(map) && !intVec2.Impassable(map) && !intVec1.Impassable(map) &&
			    !intVec3.Impassable(map))
			{
				// A frame of an impassable thing, such as a wall under construction, also blocks
				// placement.
				var first = GetFirst(intVec, map) as Frame;
				var first2 = GetFirst(intVec2, map) as Frame;
				var first3 = GetFirst(intVec1, map) as Frame;
				var first4 = GetFirst(intVec3, map) as Frame;
				if ((first != null && first.def.entityDefToBuild != null &&
				     first.def.entityDefToBuild.passability == Traversability.Impassable) ||
				    (first2 != null && first2.def.entityDefToBuild != null &&
				     first2.def.entityDefToBuild.passability == Traversability.Impassable) ||
				    (first3 != null && first3.def.entityDefToBuild != null &&
				     first3.def.entityDefToBuild.passability == Traversability.Impassable) || (first4 != null &&
					first4.def.entityDefToBuild != null &&
					first4.def.entityDefToBuild.passability == Traversability.Impassable))
				{
					// All rejections share the message keyed ACUnit.
					result = "ACUnit".Translate();
				}
				else
				{
					// A blueprint of an impassable thing likewise blocks, so a planned wall counts
					// as a wall.
					var first5 = GetFirst(intVec, map) as Blueprint;
					var first6 = GetFirst(intVec2, map) as Blueprint;
					var first7 = GetFirst(intVec1, map) as Blueprint;
					var first8 = GetFirst(intVec3, map) as Blueprint;
					if ((first5 != null && first5.def.entityDefToBuild != null &&
					     first5.def.entityDefToBuild.passability == Traversability.Impassable) ||
					    (first6 != null && first6.def.entityDefToBuild != null &&
					     first6.def.entityDefToBuild.passability == Traversability.Impassable) ||
					    (first7 != null && first7.def.entityDefToBuild != null &&
					     first7.def.entityDefToBuild.passability == Traversability.Impassable) || (first8 != null &&
						first8.def.entityDefToBuild != null &&
						first8.def.entityDefToBuild.passability == Traversability.Impassable))
					{
						result = "ACUnit".Translate();
					}
					else
					{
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
			var currentMap = Find.CurrentMap;
			var intVec = center + IntVec3.South.RotatedBy(rot);
			var intVec1 = intVec;
			if (rot == Rot4.East)
			{
				intVec1 = new IntVec3(intVec.x, intVec.y, intVec.z - 1);
			}
			else if (rot == Rot4.West)
			{
				intVec1 = new IntVec3(intVec.x, intVec.y, intVec.z + 1);
			}
			else if (rot == Rot4.North)
			{
				intVec1 = new IntVec3(intVec.x + 1, intVec.y, intVec.z);
			}
			else if (rot == Rot4.South)
			{
				intVec1 = new IntVec3(intVec.x - 1, intVec.y, intVec.z);
			}

			var intVec2 = center + IntVec3.North.RotatedBy(rot);
			var intVec3 = intVec2;
			if (rot == Rot4.East)
			{
				intVec3 = new IntVec3(intVec2.x, intVec2.y, intVec2.z - 1);
			}
			else if (rot == Rot4.West)
			{
				intVec3 = new IntVec3(intVec2.x, intVec2.y, intVec2.z + 1);
			}
			else if (rot == Rot4.North)
			{
				intVec3 = new IntVec3(intVec2.x + 1, intVec2.y, intVec2.z);
			}
			else if (rot == Rot4.South)
			{
				intVec3 = new IntVec3(intVec2.x - 1, intVec2.y, intVec2.z);
			}

			// Cold cells are outlined in the cold color, hot cells in translucent grey.
			GenDraw.DrawFieldEdges(
				new List<IntVec3>
				{
					intVec,
					intVec1
				}, GenTemperature.ColorSpotCold);
			GenDraw.DrawFieldEdges(
				new List<IntVec3>
				{
					intVec2,
					intVec3
				}, new Color(0.9f, 0.9f, 0.9f, 0.5f));
			var room = intVec2.GetRoom(currentMap);
			var room2 = intVec.GetRoom(currentMap);
			// One shared indoor room is outlined cold. Otherwise the hot room is outlined grey if
			// indoors, else the cold room is outlined cold if indoors. Outdoor rooms are never
			// outlined.
			if (room != null && room2 != null)
			{
				if (room == room2 && !room.UsesOutdoorTemperature)
				{
					GenDraw.DrawFieldEdges(room.Cells.ToList(), GenTemperature.ColorRoomCold);
				}
				else if (!room.UsesOutdoorTemperature)
				{
					GenDraw.DrawFieldEdges(room.Cells.ToList(), new Color(0.9f, 0.9f, 0.9f, 0.5f));
				}
				else if (!room2.UsesOutdoorTemperature)
				{
					GenDraw.DrawFieldEdges(room2.Cells.ToList(), GenTemperature.ColorRoomCold);
				}
			}
		}

		/// <summary>
		/// Returns the first blueprint or building in the cell, or null. AllowsPlacing examines
		/// only this one thing per cell.
		/// </summary>
		private Thing GetFirst(IntVec3 c, Map map)
		{
			var thingList = c.GetThingList(map);
			for (var i = 0; i < thingList.Count; i++)
			{
				var thing = thingList[i];
				var flag = thing != null && (thing is Blueprint || thing is Building);
				if (flag)
				{
					return thing;
				}
			}

			return null;
		}
	}
}
