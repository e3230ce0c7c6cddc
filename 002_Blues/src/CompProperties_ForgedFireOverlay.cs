/*
 * Reuses the inherited emitter settings but attaches the overlay comp to things using these
 * properties.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace Blues
{
    public class CompProperties_ForgedFireOverlay : CompProperties_ForgedFireEmitter
    {
        public CompProperties_ForgedFireOverlay()
        {
            // Assigning compClass makes RimWorld create a CompForgedFireOverlay for each def using
            // these properties.
            compClass = typeof(CompForgedFireOverlay);
        }
    }
}
