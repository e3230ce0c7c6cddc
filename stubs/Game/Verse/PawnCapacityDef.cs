// Stand-in for the host game's pawn capacities (PawnCapacityDef, PawnCapacitiesHandler, PawnCapacityUtility) and their core DefOfs.
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class PawnCapacityDef : Def
    {
        /// <summary>Capacities a living humanlike dies without.</summary>
        public bool lethalFlesh;
        /// <summary>The body part tag whose parts give this capacity (plain: level = their mean efficiency).</summary>
        public BodyPartTagDef partTag;
    }

    public partial class PawnCapacitiesHandler
    {
        private readonly Pawn pawn;
        public PawnCapacitiesHandler(Pawn pawn) { this.pawn = pawn; }
        public float GetLevel(PawnCapacityDef capacity)
        {
            // Unlike the game, which uses each capacity's worker and hediff modifiers, this stub
            // takes the plain mean health fraction of the tagged parts, and gives 1 when none are
            // tagged.
            List<BodyPartRecord> parts = pawn.RaceProps?.body?.AllParts.Where(p => capacity.partTag != null && p.def.tags.Contains(capacity.partTag)).ToList();
            if (parts == null || parts.Count == 0) return 1f;
            return parts.Average(p => PawnCapacityUtility.CalculatePartEfficiency(pawn.health.hediffSet, p));
        }
        public bool CapableOf(PawnCapacityDef capacity) => GetLevel(capacity) > 0f;
    }

    public static partial class PawnCapacityUtility
    {
        /// <summary>
        /// Here impactors and forTradePrice are ignored; the game fills the impactor list.
        /// </summary>
        public static float CalculateCapacityLevel(HediffSet diffSet, PawnCapacityDef capacity, List<PawnCapacityUtility.CapacityImpactor> impactors = null, bool forTradePrice = false) => diffSet.pawn.health.capacities.GetLevel(capacity);
        public abstract partial class CapacityImpactor { }

        /// <summary>A part's health over its max health; 0 when missing.</summary>
        public static float CalculatePartEfficiency(HediffSet diffSet, BodyPartRecord part, bool ignoreAddedParts = false, List<CapacityImpactor> impactors = null)
        {
            float max = part.def.GetMaxHealth(diffSet.pawn);
            return max <= 0f ? 0f : diffSet.GetPartHealth(part) / max;
        }
    }
}

namespace RimWorld
{
    using Verse;

    [DefOf]
    public static partial class PawnCapacityDefOf
    {
        public static PawnCapacityDef Manipulation;
        public static PawnCapacityDef Moving;
        public static PawnCapacityDef BloodPumping;
        public static PawnCapacityDef Breathing;
    }

    [DefOf]
    public static partial class BodyPartDefOf
    {
        public static BodyPartDef Eye;
        public static BodyPartDef Heart;
    }
}
