/*
 * Two real-time throttles live here. One caches whether more than one pawn is selected and
 * re-reads the selection at most once per interval. The other reports when a caller-owned deadline
 * has passed and pushes that deadline forward by the interval.
 */
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse;
namespace Brarevel.CleanCommandBar
{
    public static class TimeThrottle
    {
        private static float _nextSelectionRefreshSec = -1f;
        private static bool _cachedMultiSelection;
        public static bool IsMultiSelectionActive(float intervalSec = 0.500f)
        {
            float sec = Time.realtimeSinceStartup;
            if (sec < _nextSelectionRefreshSec) return _cachedMultiSelection;
            // Outside a game with a current map the cached answer is kept as is, but the next
            // refresh time still moves forward.
            if (Current.ProgramState == ProgramState.Playing && Find.CurrentMap != null)
            {
                var sel = Find.Selector;
                _cachedMultiSelection = sel != null && sel.SelectedPawns.Count > 1;
            }
            _nextSelectionRefreshSec = sec + intervalSec;
            return _cachedMultiSelection;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ShouldRebuild(ref float nextRebuildAtSec, float intervalSec = 1.000f)
        {
            float sec = Time.realtimeSinceStartup;
            // Example: with sec 12.3 and interval 1.0, a deadline of 12.0 returns true and becomes
            // 13.3, so calls before 13.3 return false.
            if (sec < nextRebuildAtSec) return false;
            nextRebuildAtSec = sec + intervalSec;
            return true;
        }
    }
}
