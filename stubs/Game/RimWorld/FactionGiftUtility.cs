// Stand-in for the host game's FactionGiftUtility: goodwill from gifts.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using Verse;

namespace RimWorld
{
    public static partial class FactionGiftUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int PostProcessedGoodwillChange(float goodwillChange, Faction theirFaction) => (int)goodwillChange;
        /// <summary>
        /// Always 0 here; RimWorld derives gift goodwill from the gifts' market value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetGoodwillChange(IEnumerable<IThingHolder> pods, Settlement giveTo) => 0;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetGoodwillChange(List<Tradeable> tradeables, Faction theirFaction) => PostProcessedGoodwillChange(tradeables.Count, theirFaction);
    }
}
