// Stand-in for the host game's stat lookups (StatExtension): a def's base value, scaled by its stuff's factor and offset.
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public static partial class StatExtension
    {
        public static float GetStatValueAbstract(this BuildableDef def, StatDef stat, ThingDef stuff = null)
        {
            StatModifier m = def.statBases?.FirstOrDefault(s => s.stat == stat);
            float value = m?.value ?? stat.defaultBaseValue;
            if (stuff?.stuffProps != null)
            {
                value *= stuff.stuffProps.statFactors?.FirstOrDefault(s => s.stat == stat)?.value ?? 1f;
                value += stuff.stuffProps.statOffsets?.FirstOrDefault(s => s.stat == stat)?.value ?? 0f;
            }
            return value;
        }
        /// <summary>
        /// Ignores both flags and reads only def and stuff; the game also applies stat parts,
        /// offsets and caching.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true, int cacheStaleAfterTicks = -1) => thing.def.GetStatValueAbstract(stat, thing.Stuff);
        public static bool StatBaseDefined(this BuildableDef def, StatDef stat) => def.statBases != null && def.statBases.Any(s => s.stat == stat);
    }
}
