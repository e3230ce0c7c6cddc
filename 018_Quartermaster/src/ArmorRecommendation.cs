/*
 * Holds everything gathered about one apparel candidate: the def, its material, the best possible
 * material, the recipe, three protection ratings, the availability and ownership flags, per-stat
 * utility values and the covered slots. Computed properties combine the flags and build display
 * strings from the def's apparel data.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace Quartermaster
{
    public class ArmorRecommendation
    {
        public ThingDef ArmorDef;
        public ThingDef StuffDef;
        public ThingDef BestPossibleStuffDef;
        public RecipeDef Recipe;
        public float SharpRating;
        public float BluntRating;
        public float HeatRating;
        public bool ResearchDone;
        public bool BenchAvailable;
        public bool MaterialsAvailable;
        public Thing ExistingThing;
        public bool IsForbidden;
        public bool IsTainted;
        public bool IsWorn;
        /// <summary>
        /// Ownership has no flag of its own and is true exactly when an existing item has been
        /// attached.
        /// </summary>
        public bool IsOwned => ExistingThing != null;
        public bool IsFullyAvailable => ResearchDone && BenchAvailable && MaterialsAvailable;
        /// <summary>
        /// Same as IsFullyAvailable but drops the materials check, so an item can count as
        /// craftable while its materials are short.
        /// </summary>
        public bool IsCraftableIgnoringMaterials => ResearchDone && BenchAvailable;
        /// <summary>
        /// Both collections start empty rather than null, so callers can add to them or enumerate
        /// them without checks.
        /// </summary>
        public Dictionary<StatDef, float> UtilStatValues = new Dictionary<StatDef, float>();
        public List<(BodyPartGroupDef, ApparelLayerDef)> CoveredSlots = new List<(BodyPartGroupDef, ApparelLayerDef)>();

        /// <summary>
        /// Gives "?" when the def has no apparel data, for example "Torso, Shoulders [Middle]" for
        /// two groups and one layer, and only the body part text when there are no layers; an
        /// unlabeled layer shows its defName.
        /// </summary>
        public string SlotLabel
        {
            get
            {
                var apparel = ArmorDef?.apparel;
                if (apparel == null) return "?";
                string bodyParts = apparel.bodyPartGroups == null ? "?" :
                    string.Join(", ", System.Linq.Enumerable.Select(apparel.bodyPartGroups, g => g.label.CapitalizeFirst()));
                string layers = apparel.layers != null && apparel.layers.Count > 0
                    ? "[" + string.Join(", ", System.Linq.Enumerable.Select(apparel.layers, l => l.label.NullOrEmpty() ? l.defName : l.label.CapitalizeFirst())) + "]"
                    : "";
                return layers.Length > 0 ? bodyParts + " " + layers : bodyParts;
            }
        }

        /// <summary>
        /// Lists the unmet conditions in a fixed order, so no bench and no materials gives "bench,
        /// materials"; it is empty when fully available.
        /// </summary>
        public string BlockReason
        {
            get
            {
                var parts = new List<string>();
                if (!ResearchDone) parts.Add("research");
                if (!BenchAvailable) parts.Add("bench");
                if (!MaterialsAvailable) parts.Add("materials");
                return parts.Count > 0 ? string.Join(", ", parts) : "";
            }
        }

        /// <summary>
        /// Same as BlockReason without the materials check, pairing with
        /// IsCraftableIgnoringMaterials.
        /// </summary>
        public string BlockReasonIgnoringMaterials
        {
            get
            {
                var parts = new List<string>();
                if (!ResearchDone) parts.Add("research");
                if (!BenchAvailable) parts.Add("bench");
                return parts.Count > 0 ? string.Join(", ", parts) : "";
            }
        }
    }
}
