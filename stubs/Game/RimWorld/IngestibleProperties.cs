// Stand-in for the host game's ingestible properties (IngestibleProperties): what a food or drug is made from and does.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class IngestibleProperties
    {
        public ThingDef sourceDef;
        public List<IngestionOutcomeDoer> outcomeDoers;
        public RoyalTitleDef maxSatisfiedTitle;
        public RoyalTitleDef MaxSatisfiedTitle() => maxSatisfiedTitle;
        /// <summary>
        /// Yields no stats here, unlike RimWorld's.
        /// </summary>
        private IEnumerable<StatDrawEntry> SpecialDisplayStats() { yield break; }
    }

    public partial class RoyalTitleDef : Def
    {
        public string GetLabelCapForBothGenders() => LabelCap;
    }

    public partial class StatDrawEntry
    {
        public string LabelCap;
        public string ValueString;
    }

    public abstract partial class IngestionOutcomeDoer { }

    public partial class IngestionOutcomeDoer_GiveHediff : IngestionOutcomeDoer
    {
        public HediffDef hediffDef;
        public float severity = -1f;
    }

    public partial class CompProperties_Drug : CompProperties
    {
        public float minToleranceToAddict;
    }

    public static partial class DrugStatsUtility
    {
        public static CompProperties_Drug GetDrugComp(ThingDef d) => d.GetCompProperties<CompProperties_Drug>();
        public static IngestionOutcomeDoer_GiveHediff GetToleranceGiver(ThingDef d) => d.ingestible?.outcomeDoers?.Find(o => o is IngestionOutcomeDoer_GiveHediff) as IngestionOutcomeDoer_GiveHediff;
        /// <summary>
        /// Always 0 here; RimWorld derives the interval from the drug's tolerance gain and decay.
        /// </summary>
        public static float GetSafeDoseInterval(ThingDef d, float multiplier = 1f) => 0f;
    }
}
