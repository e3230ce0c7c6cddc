/*
 * Holds the data gathered about one weapon candidate: def, material, recipe, score, a secondary
 * value, ranged or thrown kind, availability flags, ownership, forbidden and persona state.
 * Computed properties combine the three availability flags and name the ones that are unmet.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace Quartermaster
{
    public class WeaponRecommendation
    {
        public ThingDef WeaponDef;
        public ThingDef StuffDef;
        public ThingDef BestPossibleStuffDef;
        public RecipeDef Recipe;
        public float Score;
        public float SecondaryValue;
        public bool IsRanged;
        public bool IsThrown;
        public bool ResearchDone;
        public bool BenchAvailable;
        public bool MaterialsAvailable;
        public Thing ExistingThing;
        public bool IsOwned => ExistingThing != null;
        public bool IsForbidden;
        public bool IsPersona;
        /// <summary>
        /// True only when research, bench and materials are all in place; the next property drops
        /// the materials check.
        /// </summary>
        public bool IsFullyAvailable => ResearchDone && BenchAvailable && MaterialsAvailable;
        public bool IsCraftableIgnoringMaterials => ResearchDone && BenchAvailable;

        public string BlockReason
        {
            get
            {
                var parts = new List<string>();
                if (!ResearchDone) parts.Add("research");
                if (!BenchAvailable) parts.Add("bench");
                if (!MaterialsAvailable) parts.Add("materials");
                // Joining an empty list returns an empty string, so a fully available weapon gives
                // "".
                return string.Join(", ", parts);
            }
        }

        public string BlockReasonIgnoringMaterials
        {
            get
            {
                var parts = new List<string>();
                if (!ResearchDone) parts.Add("research");
                if (!BenchAvailable) parts.Add("bench");
                // Names only the research and bench gaps, so a weapon short only on materials
                // gives "".
                return string.Join(", ", parts);
            }
        }
    }
}
