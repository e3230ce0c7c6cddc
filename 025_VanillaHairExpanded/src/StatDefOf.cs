/*
 * Gives code a static handle to the SculptingSpeed stat.
 */
using Verse;
using RimWorld;

namespace VanillaHairExpanded
{
    [DefOf]
    public static class StatDefOf
    {
        /// <summary>
        /// RimWorld fills this by matching defName to field name.
        /// </summary>
        public static StatDef SculptingSpeed;
    }
}
