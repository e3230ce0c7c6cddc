// Stand-in for the host game's HediffSet: the hediffs a pawn has.
using Verse.AI;
using RimWorld;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class HediffSet
    {
        public void AddDirect(Hediff hediff, DamageInfo? dinfo = null, DamageWorker.DamageResult damageResult = null) { hediff.pawn = pawn; hediffs.Add(hediff); hediff.PostAdd(dinfo); }
        /// <summary>
        /// Always null here; the game picks a random part weighted by coverage.
        /// </summary>
        public BodyPartRecord GetRandomNotMissingPart(DamageDef damDef, BodyPartHeight height = BodyPartHeight.Undefined, BodyPartDepth depth = BodyPartDepth.Undefined, BodyPartRecord from = null) => null;
        /// <summary>
        /// Fixed at 1 here; the game multiplies in the hediff stages.
        /// </summary>
        public float RestFallFactor => 1f;
        /// <summary>
        /// mustBeVisible is ignored here, so hidden hediffs count too; the game skips them when it
        /// is set.
        /// </summary>
        public Hediff GetFirstHediffOfDef(HediffDef def, bool mustBeVisible = false) => hediffs.FirstOrDefault(h => h.def == def);
        public Pawn pawn;
        public List<Hediff> hediffs = new List<Hediff>();
        public HediffSet(Pawn pawn) { this.pawn = pawn; }
        private bool PartMissing(BodyPartRecord part)
        {
            for (BodyPartRecord r = part; r != null; r = r.parent)
                if (hediffs.Any(h => h is Hediff_MissingPart && h.Part == r)) return true;
            return false;
        }
        public IEnumerable<BodyPartRecord> GetNotMissingParts(BodyPartHeight height = BodyPartHeight.Undefined, BodyPartDepth depth = BodyPartDepth.Undefined, BodyPartTagDef tag = null, BodyPartRecord partParent = null) =>
            (pawn.RaceProps?.body?.AllParts ?? new List<BodyPartRecord>()).Where(p => !PartMissing(p) && (tag == null || p.def.tags.Contains(tag)) && (partParent == null || p.parent == partParent));
        /// <summary>Max health less the injuries on the part; 0 when missing.</summary>
        public float GetPartHealth(BodyPartRecord part)
        {
            if (part == null || PartMissing(part)) return 0f;
            float health = part.def.GetMaxHealth(pawn) - hediffs.Where(h => h is Hediff_Injury && h.Part == part).Sum(h => h.Severity);
            return health < 0f ? 0f : health;
        }
        public bool HasHediff(HediffDef def, bool mustBeVisible = false) => hediffs.Any(h => h.def == def);
        public BodyPartRecord GetBrain() => pawn.RaceProps?.body?.AllParts.FirstOrDefault(p => p.def.tags.Any(t => t.defName == "ConsciousnessSource"));
    }
}
