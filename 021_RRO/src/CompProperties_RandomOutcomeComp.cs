/*
 * Holds the weapon tags that RandomOutcomeComp chooses from, and ties these properties to that
 * comp class.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;

namespace RRO
{
    internal class CompProperties_RandomOutcomeComp : CompProperties
    {
        public List<string> canProvideTags = new List<string>();

        public CompProperties_RandomOutcomeComp()
        {
            compClass = typeof(RandomOutcomeComp);
        }
    }
}
