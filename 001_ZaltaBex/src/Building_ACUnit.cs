using RimWorld;
using UnityEngine;
using Verse;

namespace ZaltaBex
{
    /// <summary>
    /// Two-cell-wide cooler: cold cells on the rotated south side, hot cells on the rotated north
    /// side. PlaceWorker_ACUnit must use the same four cells.
    /// </summary>
    internal class Building_ACUnit : Building_TempControl
    {
        public override void TickRare()
        {
            var flag = compPowerTrader.PowerOn;
            if (flag)
            {
                var intVec = Position + IntVec3.South.RotatedBy(Rotation);
                var intVec1 = intVec;
                // The second cell is one step along the rotated east axis, e.g. x + 1 when facing
                // north.
                if (Rotation == Rot4.East)
                {
                    intVec1 = new IntVec3(intVec.x, intVec.y, intVec.z - 1);
                }
                else if (Rotation == Rot4.West)
                {
                    intVec1 = new IntVec3(intVec.x, intVec.y, intVec.z + 1);
                }
                else if (Rotation == Rot4.North)
                {
                    intVec1 = new IntVec3(intVec.x + 1, intVec.y, intVec.z);
                }
                else if (Rotation == Rot4.South)
                {
                    intVec1 = new IntVec3(intVec.x - 1, intVec.y, intVec.z);
                }

                var intVec2 = Position + IntVec3.North.RotatedBy(Rotation);
                var intVec3 = intVec2;
                if (Rotation == Rot4.East)
                {
                    intVec3 = new IntVec3(intVec2.x, intVec2.y, intVec2.z - 1);
                }
                else if (Rotation == Rot4.West)
                {
                    intVec3 = new IntVec3(intVec2.x, intVec2.y, intVec2.z + 1);
                }
                else if (Rotation == Rot4.North)
                {
                    intVec3 = new IntVec3(intVec2.x + 1, intVec2.y, intVec2.z);
                }
                else if (Rotation == Rot4.South)
                {
                    intVec3 = new IntVec3(intVec2.x - 1, intVec2.y, intVec2.z);
                }

                var flag1 = false;
                // If any of the four cells is impassable, cooling is skipped and the unit stays at
                // low power.
                if (!intVec2.Impassable(Map) && !intVec3.Impassable(Map) && !intVec.Impassable(Map) &&
                    !intVec1.Impassable(Map))
                {
                    var temperature = intVec2.GetTemperature(Map);
                    var temperature1 = intVec.GetTemperature(Map);
                    var num = temperature - temperature1;
                    // Above 40 on the cold side, the gap is measured from 40 instead: hot 60, cold
                    // 45 gives 20, not 15.
                    if (temperature - 40f > num)
                    {
                        num = temperature - 40f;
                    }

                    // Hot 50, cold 20: 1 - 30 × 0.0076923 ≈ 0.77. A gap of 130 or more clamps this
                    // to 0.
                    var num1 = 1f - (num * 0.0076923077f);
                    if (num1 < 0f)
                    {
                        num1 = 0f;
                    }

                    var num2 = compTempControl.Props.energyPerSecond * num1 * 4.1666665f;
                    var num3 = GenTemperature.ControlTemperatureTempChange(intVec, Map, num2,
                        compTempControl.targetTemperature);
                    // Full power is drawn only while the cold room's temperature actually changes.
                    if (!Mathf.Approximately(num3, 0f))
                    {
                        flag1 = true;
                        intVec.GetRoom(Map).Temperature += num3;
                        GenTemperature.PushHeat(intVec2, Map, -num2);
                    }
                }

                var props = compPowerTrader.Props;
                if (flag1)
                {
                    compPowerTrader.PowerOutput = -props.basePowerConsumption;
                }
                else
                {
                    compPowerTrader.PowerOutput = -props.basePowerConsumption *
                                                  compTempControl.Props.lowPowerConsumptionFactor;
                }

                compTempControl.operatingAtHighPower = flag1;
            }
        }
    }
}
