// Stand-in for the host game's temperature helpers (GenTemperature): a room's change toward a target, bounded by energy per cell, and heat pushed into a room.
using UnityEngine;
using Verse;

namespace RimWorld
{
    public static partial class GenTemperature
    {
        public static readonly Color ColorSpotCold = new Color(0.3f, 0.6f, 1f, 0.6f);
        public static readonly Color ColorRoomCold = new Color(0.3f, 0.6f, 1f, 0.3f);

        /// <summary>The change of the cell's indoor room toward the target: at most energyLimit spread over its cells, never past the target.</summary>
        public static float ControlTemperatureTempChange(IntVec3 cell, Map map, float energyLimit, float targetTemperature)
        {
            Room room = cell.GetRoom(map);
            if (room == null || room.UsesOutdoorTemperature) return 0f;
            float perCell = energyLimit / room.CellCount;
            float toTarget = targetTemperature - room.Temperature;
            return energyLimit > 0f ? Mathf.Max(Mathf.Min(toTarget, perCell), 0f) : Mathf.Min(Mathf.Max(toTarget, perCell), 0f);
        }

        /// <summary>Spreads the energy over the cell's indoor room; outdoors it is lost.</summary>
        public static bool PushHeat(IntVec3 c, Map map, float energy)
        {
            Room room = c.GetRoom(map);
            if (room == null || room.UsesOutdoorTemperature) return false;
            room.Temperature += energy / room.CellCount;
            return true;
        }
    }
}
