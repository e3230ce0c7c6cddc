/*
 * Chooses a thought stage from nearby radios: stage 1 within 8 cells of a spacer radio and stage 0
 * within 5 cells of an industrial radio. Spacer radios are scanned first, so they win when both
 * are in range. A radio counts when it has no power comp or its power is on. Unspawned pawns get
 * no thought, since they have no map to scan.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace ZaltaBex
{
	internal class ThoughtWorker_RadioBase : ThoughtWorker
	{
		protected override ThoughtState CurrentStateInternal(Pawn p)
		{
			var flag = false;
			ThoughtState result;
			if (!p.Spawned)
			{
				result = false;
			}
			else
			{
				List<Thing> spacerRadios = p.Map.listerThings.ThingsOfDef(ThingDefOf.Radio_Spacer);
				for (var i = 0; i < spacerRadios.Count; i++)
				{
					var powerTrader = spacerRadios[i].TryGetComp<CompPowerTrader>();
					if (powerTrader == null || powerTrader.PowerOn)
					{
						if (p.Position.InHorDistOf(spacerRadios[i].Position, 8f))
						{
							return ThoughtState.ActiveAtStage(1);
						}
					}
				}

				List<Thing> industrialRadios = p.Map.listerThings.ThingsOfDef(ThingDefOf.Radio_Industrial);
				for (var j = 0; j < industrialRadios.Count; j++)
				{
					var powerTrader = industrialRadios[j].TryGetComp<CompPowerTrader>();
					if (powerTrader == null || (powerTrader.PowerOn && !flag))
					{
						if (p.Position.InHorDistOf(industrialRadios[j].Position, 5f))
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
