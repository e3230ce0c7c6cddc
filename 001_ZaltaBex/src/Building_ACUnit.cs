/*
 * Runs a powered cooler that has two cells on a cold side and two on a hot side, checked every
 * rare tick. The rotation fixes which cells those are. When all four cells are passable, it moves
 * the cold cell's room toward the target temperature and pushes matching heat into the hot cell.
 * Efficiency drops as the hot side gets hotter, which shrinks the energy per tick. Power draw is
 * then set to full or to the low-power factor, and that choice is written back to the temperature
 * comp.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ZaltaBex
{
    internal class Building_ACUnit : Building_TempControl
    {
        public override void TickRare()
        {
            if (compPowerTrader.PowerOn)
            {
                // The cold side starts one cell to the building's local south. Facing North at
                // (10,0,10) this is (10,0,9), and the rotation branch below adds the neighbour
                // (11,0,9).
                var coldCell = Position + IntVec3.South.RotatedBy(Rotation);
                var secondColdCell = coldCell;
                if (Rotation == Rot4.East)
                {
                    secondColdCell = new IntVec3(coldCell.x, coldCell.y, coldCell.z - 1);
                }
                else if (Rotation == Rot4.West)
                {
                    secondColdCell = new IntVec3(coldCell.x, coldCell.y, coldCell.z + 1);
                }
                else if (Rotation == Rot4.North)
                {
                    secondColdCell = new IntVec3(coldCell.x + 1, coldCell.y, coldCell.z);
                }
                else if (Rotation == Rot4.South)
                {
                    secondColdCell = new IntVec3(coldCell.x - 1, coldCell.y, coldCell.z);
                }

                // The hot side mirrors the cold side behind the building. For the same North
                // example it is (10,0,11) plus (11,0,11).
                var hotCell = Position + IntVec3.North.RotatedBy(Rotation);
                var secondHotCell = hotCell;
                if (Rotation == Rot4.East)
                {
                    secondHotCell = new IntVec3(hotCell.x, hotCell.y, hotCell.z - 1);
                }
                else if (Rotation == Rot4.West)
                {
                    secondHotCell = new IntVec3(hotCell.x, hotCell.y, hotCell.z + 1);
                }
                else if (Rotation == Rot4.North)
                {
                    secondHotCell = new IntVec3(hotCell.x + 1, hotCell.y, hotCell.z);
                }
                else if (Rotation == Rot4.South)
                {
                    secondHotCell = new IntVec3(hotCell.x - 1, hotCell.y, hotCell.z);
                }

                var operatingAtHighPower = false;
                // All four cells must be open, but only the first cell of each side is read for
                // temperature or changed.
                if (!hotCell.Impassable(Map) && !secondHotCell.Impassable(Map) && !coldCell.Impassable(Map) &&
                    !secondColdCell.Impassable(Map))
                {
                    var hotTemperature = hotCell.GetTemperature(Map);
                    var coldTemperature = coldCell.GetTemperature(Map);
                    var temperatureGap = hotTemperature - coldTemperature;
                    // The gap is never less than hot minus 40, so a hot side above 40 degrees
                    // costs efficiency even when both sides are close in temperature.
                    if (hotTemperature - 40f > temperatureGap)
                    {
                        temperatureGap = hotTemperature - 40f;
                    }

                    // Example: hot 30 and cold 20 give a gap of 10 and an efficiency of about
                    // 0.923. A gap of 130 or more clamps to 0, which leaves no energy to move.
                    var efficiency = 1f - (temperatureGap * 0.0076923077f);
                    if (efficiency < 0f)
                    {
                        efficiency = 0f;
                    }

                    var energyLimit = compTempControl.Props.energyPerSecond * efficiency * 4.1666665f;
                    var temperatureChange = GenTemperature.ControlTemperatureTempChange(coldCell, Map, energyLimit,
                        compTempControl.targetTemperature);
                    // A near-zero change means the target is met or no energy is available. The
                    // unit then pushes no heat and drops to low power below.
                    if (!Mathf.Approximately(temperatureChange, 0f))
                    {
                        operatingAtHighPower = true;
                        coldCell.GetRoom(Map).Temperature += temperatureChange;
                        GenTemperature.PushHeat(hotCell, Map, -energyLimit);
                    }
                }

                var props = compPowerTrader.Props;
                if (operatingAtHighPower)
                {
                    compPowerTrader.PowerOutput = -props.basePowerConsumption;
                }
                else
                {
                    compPowerTrader.PowerOutput = -props.basePowerConsumption *
                                                  compTempControl.Props.lowPowerConsumptionFactor;
                }

                compTempControl.operatingAtHighPower = operatingAtHighPower;
            }
        }
    }
}
