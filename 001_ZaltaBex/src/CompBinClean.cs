/*
 * Counts ticks and, each time the count reaches TimerInTicks, resets it and destroys the first
 * home-area filth lying within Radius of the parent. Each cycle destroys at most one filth.
 */
using Verse;

namespace ZaltaBex
{
	public class CompBinClean : ThingComp
	{
		private int TicksCounted = 0;
		public CompProperties_BinClean Cleanprops => props as CompProperties_BinClean;

		public override void CompTick()
		{
			TicksCounted++;
			// The first comparison sees a count of 1, so a TimerInTicks of 0 or less is never
			// matched.
			if (TicksCounted == Cleanprops.TimerInTicks)
			{
				TicksCounted = 0;
				var map = parent.Map;
				var filthInHomeArea = map.listerFilthInHomeArea.FilthInHomeArea;
				for (var i = 0; i < filthInHomeArea.Count; i++)
				{
					if (filthInHomeArea[i].Position.InHorDistOf(parent.Position, Cleanprops.Radius))
					{
						filthInHomeArea[i].Destroy();
						break;
					}
				}
			}

			base.CompTick();
		}
	}
}
