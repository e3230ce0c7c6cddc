using System.Collections.Generic;
using RimWorld;
using Verse;

namespace ZaltaBex
{
	internal class ThoughtWorker_RadioBase : ThoughtWorker
	{
		/// <summary>
		/// Spacer radios within 8 cells give stage 1 and are checked first, so they win over
		/// industrial radios within 5 cells, which give stage 0.
		/// </summary>
		protected override ThoughtState CurrentStateInternal(Pawn p)
		{
			var flag = false;
			// Unspawned pawns get no radio thought.
			var flag2 = !p.Spawned;
			ThoughtState result;
			if (flag2)
			{
				result = false;
			}
			else
			{
				List<Thing> list = p.Map.listerThings.ThingsOfDef(ThingDefOf.Radio_Spacer);
				for (var i = 0; i < list.Count; i++)
				{
					var powerTrader = list[i].TryGetComp<CompPowerTrader>();
					// A radio without CompPowerTrader counts as powered.
					var flag3 = powerTrader == null || powerTrader.PowerOn;
					if (flag3)
					{
						var flag4 = p.Position.InHorDistOf(list[i].Position, 8f);
						if (flag4)
						{
							return ThoughtState.ActiveAtStage(1);
						}
					}
				}

				List<Thing> list2 = p.Map.listerThings.ThingsOfDef(ThingDefOf.Radio_Industrial);
				for (var j = 0; j < list2.Count; j++)
				{
					var powerTrader2 = list2[j].TryGetComp<CompPowerTrader>();
					var flag5 = powerTrader2 == null || (powerTrader2.PowerOn && !flag);
					if (flag5)
					{
						var flag6 = p.Position.InHorDistOf(list2[j].Position, 5f);
						if (flag6)
						{
							return ThoughtState.ActiveAtStage(0);
						}
					}
				}

				result = false;
			}

			return result;
		}
	}
}
