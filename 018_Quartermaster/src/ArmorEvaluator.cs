/*
 * Turns apparel and weapon defs into ranked gear recommendations. Apparel comes either from
 * crafting recipes, priced with the best stuff the map stocks, or from things on the map or worn,
 * and becomes ArmorRecommendation records with armour ratings, covered body-part/layer slots and
 * utility stat values. GetBestArmorSet and GetBestArmorSetForPreset filter those records and pass
 * them to greedy pickers, which grow a wearable set while tracking stacked sharp armour per body
 * region. Scoring reads shared static state: the first enabled entry of Groups, and OtherStats,
 * which each GetAllArmorRecommendations scan rebuilds. Weapon queries rank weapons by computed
 * DPS, and TryCraftBill queues one craft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace Quartermaster
{
    public static class ArmorEvaluator
    {
        /// <summary>
        /// The armour stat defs are captured once, when the class is first initialised, and every
        /// armour rating read below goes through these three fields.
        /// </summary>
        static readonly StatDef Sharp = StatDefOf.ArmorRating_Sharp;
        static readonly StatDef Blunt = StatDefOf.ArmorRating_Blunt;
        static readonly StatDef Heat = StatDefOf.ArmorRating_Heat;

        /// <summary>
        /// Base sharp armour a body region may hold before further sharp pieces there are
        /// discounted. It is public and mutable, and both greedy pickers read it once at the start
        /// of each run, so a change applies from the next run on.
        /// </summary>
        public static float ArmorCap = 2.0f;
        /// <summary>
        /// Raises the per-region cap by this fraction of the candidate piece's own blunt rating.
        /// With the default ArmorCap, a piece with blunt 0.5 sees a cap of 2.0 + 0.3 = 2.3.
        /// </summary>
        public const float BluntCapWeight = 0.6f;
        /// <summary>
        /// Reference for the agility cutoff in agile presets. The cutoff is minus this value times
        /// (1 - Slider), so at slider 0.25 a candidate whose weighted exclusion stats sum below
        /// -22.5 is dropped.
        /// </summary>
        const float AgileRefScore = 30f;

        /// <summary>
        /// Maps body part group defNames to six region indices, 0 to 5, matching the length of the
        /// regionSharp arrays in both pickers. Head, eye, ear, teeth and neck groups share region
        /// 0, and a group not listed here is not tracked for sharp stacking.
        /// </summary>
        static readonly Dictionary<string, int> _bodyPartRegion = new Dictionary<string, int>
        {
            { "FullHead", 0 }, { "UpperHead", 0 }, { "Eyes", 0 }, { "Ears", 0 },
            { "Teeth", 0 }, { "Neck", 0 },
            { "Torso", 1 }, { "Shoulders", 1 },
            { "Arms", 2 },
            { "Hands", 3 },
            { "Legs", 4 },
            { "Feet", 5 }
        };

        // Extra StatDefs surfaced dynamically from scanned armour data. Rebuilt
        // per scan.
        public static List<StatDef> OtherStats = new List<StatDef>();

        /// <summary>
        /// Backing field for Groups, built on first access.
        /// </summary>
        static List<StatGroup> _groups;
        /// <summary>
        /// OrderBy(IsLastResortStuff) sorts false before true, so these defNames are chosen only
        /// when no other allowed, non-excluded stuff passes the same filters.
        /// </summary>
        static readonly HashSet<string> _lastResortStuff = new HashSet<string> { "Gold", "Jade", "Silver" };

        static List<PresetCategory> _presets;
        /// <summary>
        /// Four presets, built lazily, each pairing stat defNames with weights. A negative weight
        /// makes lower stat values score higher: a MeleeCooldownFactor of -0.1 contributes -0.1 ×
        /// -25 = +2.5. The two agile presets also list exclusion stats, which feed the agility
        /// cutoff in GetBestArmorSetForPreset.
        /// </summary>
        public static List<PresetCategory> Presets => _presets ??= new List<PresetCategory>
        {
            new PresetCategory("Melee Heavy",  isRanged: false, agileExclusionStats: null,
                stats: new[] {
                    ("MeleeHitChance",        30f),
                    ("MeleeDamageFactor",     30f),
                    ("MeleeArmorPenetration", 25f),
                    ("MeleeCooldownFactor",  -25f)
                }),
            new PresetCategory("Melee Agile",  isRanged: false,
                agileExclusionStats: new[] { "MeleeDodgeChance", "MoveSpeed" },
                stats: new[] {
                    ("MeleeDodgeChance",  35f),
                    ("MoveSpeed",         30f),
                    ("MeleeHitChance",    25f),
                    ("MeleeCooldownFactor", -25f),
                    ("MeleeDamageFactor", 15f)
                }),
            new PresetCategory("Ranged Heavy", isRanged: true,  agileExclusionStats: null,
                stats: new[] {
                    ("ShootingAccuracyPawn",  35f),
                    ("AimingDelayFactor",    -30f),
                    ("RangedCooldownFactor", -25f),
                    ("MortarMissRadiusFactor",-15f)
                }),
            new PresetCategory("Ranged Agile", isRanged: true,
                agileExclusionStats: new[] { "MoveSpeed" },
                stats: new[] {
                    ("MoveSpeed",             35f),
                    ("ShootingAccuracyPawn",   30f),
                    ("AimingDelayFactor",    -25f),
                    ("RangedCooldownFactor", -20f)
                }),
        };

        /// <summary>
        /// Selectable scoring groups, built lazily; only the first enabled group matters anywhere
        /// in this class. The Armor group lists no stats because ComputeScore rates it from armour
        /// ratings. The Other group lists none because it scores the dynamic OtherStats list. Every
        /// other group is a weighted stat list, and Carry is weighted 0.1 instead of 30.
        /// </summary>
        public static List<StatGroup> Groups => _groups ??= new List<StatGroup>
        {
            new StatGroup("Armor", true, true, Array.Empty<(string, float)>()),
            new StatGroup("Mobility", false, false, new[] { ("MoveSpeed", 30f) }),
            new StatGroup("Shooting", false, false, new[] { ("ShootingAccuracyPawn", 30f), ("ShootingAccuracyFactor_Touch", 30f), ("ShootingAccuracyFactor_Short", 30f), ("ShootingAccuracyFactor_Medium", 30f), ("ShootingAccuracyFactor_Long", 30f), ("AimingDelayFactor", -30f), ("RangedCooldownFactor", -30f), ("MortarMissRadiusFactor", -30f) }),
            new StatGroup("Melee", false, false, new[] { ("MeleeHitChance", 30f), ("MeleeDodgeChance", 30f), ("MeleeDamageFactor", 30f), ("MeleeArmorPenetration", 30f), ("MeleeCooldownFactor", -30f) }),
            new StatGroup("Work", false, false, new[] { ("WorkSpeedGlobal", 30f), ("MiningSpeed", 30f), ("DeepDrillingSpeed", 30f), ("SmoothingSpeed", 30f), ("ConstructionSpeed", 30f), ("ConstructSuccessChance", 30f), ("SmithingSpeed", 30f), ("TailoringSpeed", 30f), ("DrugSynthesisSpeed", 30f), ("CookSpeed", 30f), ("DrugCookingSpeed", 30f), ("FoodPoisonChance", -30f), ("ButcheryFleshSpeed", 30f), ("ButcheryFleshEfficiency", 30f), ("ButcheryMechanoidSpeed", 30f), ("ButcheryMechanoidEfficiency", 30f), ("PlantWorkSpeed", 30f), ("PlantHarvestYield", 30f), ("DrugHarvestYield", 30f), ("AnimalGatherSpeed", 30f), ("AnimalGatherYield", 30f), ("TameAnimalChance", 30f), ("TrainAnimalChance", 30f), ("HuntingStealth", 30f), ("MedicalTendSpeed", 30f), ("MedicalTendQuality", 30f), ("MedicalOperationSpeed", 30f), ("MedicalSurgerySuccessChance", 30f), ("CleaningSpeed", 30f), ("ReadingSpeed", 30f), ("ResearchSpeed", 30f), ("HackingSpeed", 30f) }),
            new StatGroup("Social", false, false, new[] { ("SocialImpact", 30f), ("PawnBeauty", 30f), ("TradePriceImprovement", 30f), ("DrugSellPriceImprovement", 30f), ("NegotiationAbility", 30f), ("ArrestSuccessChance", 30f), ("BondAnimalChanceFactor", 30f), ("DiplomacyPower", 30f), ("ConversionPower", 30f), ("MeditationFocusGain", 30f), ("PsychicSensitivity", 30f) }),
            new StatGroup("Carry", false, false, new[] { ("CarryingCapacity", 0.1f) }),
            new StatGroup("Other", false, false, Array.Empty<(string, float)>()) { IsOtherGroup = true },
        };

        // Returns the raw (unweighted) score of the armour portion only
        // (the "Armor" stat group), independent of currently selected groups.
        static float RawArmorScore(ArmorRecommendation r) =>
            r.SharpRating * 6f + r.BluntRating * 2f + r.HeatRating * 0.5f;

        // Raw (unweighted) preset bonus score for a candidate, independent
        // of the currently selected groups.
        static float RawPresetBonusScore(ArmorRecommendation r, PresetCategory preset)
        {
            // Weighted sum over the preset's resolved stats; a stat the candidate lacks adds
            // nothing. For Ranged Agile, MoveSpeed 0.2 and AimingDelayFactor -0.1 give 0.2 × 35 +
            // -0.1 × -25 = 9.5.
            float bonus = 0f;
            foreach (var (stat, weight) in preset.ResolvedStats)
                if (r.UtilStatValues.TryGetValue(stat, out float v)) bonus += v * weight;
            return bonus;
        }

        /// <summary>
        /// Composite score under the first enabled group. Under Armor it is sharp × 6 + blunt × 2 +
        /// heat × 0.5, so ratings 0.8, 0.3 and 0.4 give 4.8 + 0.6 + 0.2 = 5.6. Under Other it is
        /// the unweighted sum of the candidate's OtherStats values, and a negative value lowers it.
        /// Under any other group it is value × weight over the group's stats. With no group enabled
        /// the result is 0.
        /// </summary>
        public static float ComputeScore(ArmorRecommendation rec)
        {
            var group = Groups.FirstOrDefault(g => g.Enabled);
            if (group is { IsArmorGroup: true })
                return rec.SharpRating * 6f + rec.BluntRating * 2f + rec.HeatRating * 0.5f;

            if (group is { IsOtherGroup: true })
            {
                float otherScore = 0f;
                foreach (var stat in OtherStats)
                    if (rec.UtilStatValues.TryGetValue(stat, out float v)) otherScore += v;
                return otherScore;
            }

            float score = 0f;
            if (group != null)
            {
                foreach (var (stat, weight) in group.ResolvedStats)
                    if (rec.UtilStatValues.TryGetValue(stat, out float val))
                        score += val * weight;
            }
            return score;
        }

        // Armour part of a candidate's score: counts only while the "Armor"
        // group is active (or no group is), otherwise zero.
        static float ArmorPartOnly(ArmorRecommendation r)
        {
            // A null group falls through because a property pattern never matches null. If every
            // group is disabled, the raw armour score is still returned.
            var gActive = Groups.FirstOrDefault(g => g.Enabled);
            if (gActive is { IsArmorGroup: false }) return 0f;
            return RawArmorScore(r);
        }

        // Whether a candidate has any stake at all in this preset's slider blend
        // (nonzero armour rating or a nonzero bonus stat). Candidates failing this
        // are excluded outright rather than merely scoring low.
        public static bool IsRelevantToPreset(ArmorRecommendation rec, PresetCategory preset)
        {
            // A sharp or blunt rating above zero is enough on its own, but a heat rating alone is
            // not. Otherwise a single stat whose value has the same sign as its weight qualifies,
            // so a preset stat weighted -25 needs a negative value.
            if (rec.SharpRating > 0f || rec.BluntRating > 0f) return true;
            foreach (var (stat, weight) in preset.ResolvedStats)
                if (rec.UtilStatValues.TryGetValue(stat, out float v) && v * weight > 0f) return true;
            return false;
        }

        static float ComputeAgilityScore(ArmorRecommendation rec, PresetCategory preset)
        {
            // Sums value × weight over only those preset stats that are also exclusion stats. For
            // Melee Agile, MeleeDodgeChance -0.05 and MoveSpeed -0.3 give -1.75 + -9 = -10.75.
            float score = 0f;
            var exclusions = preset.ExclusionStats;
            if (exclusions.Count == 0) return 0f;
            foreach (var (stat, weight) in preset.ResolvedStats)
            {
                if (!exclusions.Contains(stat)) continue;
                if (rec.UtilStatValues.TryGetValue(stat, out float val))
                    score += val * weight;
            }
            return score;
        }

        /// <summary>
        /// Lists, for each stat of the active group, the candidates that help that stat, with each
        /// list ordered best first. It returns null for the Armor group or when no group is active,
        /// which lets callers tell armour views from stat views. Stats that no candidate helps are
        /// left out, so the result may be empty.
        /// </summary>
        public static List<(StatDef Stat, List<(ArmorRecommendation Item, float Val)> Items)> GetGroupedUtilityItems(
            List<ArmorRecommendation> all, bool includeUnavailable, bool requireMaterials = true)
        {
            var group = Groups.FirstOrDefault(g => g.Enabled);
            if (group is null or { IsArmorGroup: true }) return null;

            // The Other group weights each discovered stat at 1, so only positive values count as
            // helping there.
            var stats = group.IsOtherGroup ? OtherStats.Select(s => (s, 1f)).ToList() : group.ResolvedStats;
            var result = new List<(StatDef, List<(ArmorRecommendation, float)>)>();

            foreach (var (stat, weight) in stats)
            {
                var items = new List<(ArmorRecommendation, float)>();
                foreach (var rec in all)
                {
                    // With includeUnavailable false, requireMaterials chooses between the full
                    // availability check and the check that ignores stock.
                    if (!includeUnavailable && !(requireMaterials ? rec.IsFullyAvailable : rec.IsCraftableIgnoringMaterials)) continue;
                    // A value helps only when its sign matches the weight. The stored Val is the
                    // raw value, not the weighted one.
                    if (rec.UtilStatValues.TryGetValue(stat, out float v))
                        if (v * weight > 0f) items.Add((rec, v));
                }
                if (items.Count == 0) continue;
                // Sorting by value × weight in descending order puts the most helpful item first
                // for either sign. With AimingDelayFactor at weight -30, values -0.2 and -0.1
                // weigh 6 and 3, so -0.2 leads.
                items.Sort((a, b) => (b.Item2 * weight).CompareTo(a.Item2 * weight));
                result.Add((stat, items));
            }
            return result;
        }

        // Shared greedy loop. `armorPartScorer` values a candidate's armour
        // contribution; `bonusPartScorer` values everything else (utility +
        // preset bonus). `forced` arrives pre-chosen and seeds coverage state.
        static List<ArmorRecommendation> RunGreedy(
            List<ArmorRecommendation> candidates,
            Func<ArmorRecommendation, float> armorPartScorer,
            Func<ArmorRecommendation, float> bonusPartScorer,
            List<ArmorRecommendation> forced = null)
        {
            // Empty candidates give an empty list only when nothing is forced; forced pieces alone
            // still come back as the chosen set.
            if (candidates.Count == 0 && (forced == null || forced.Count == 0))
                return new List<ArmorRecommendation>();

            float cap = ArmorCap;

            // Region indices are computed once for each candidate and each forced piece, because
            // the scoring loop reads them for every remaining candidate in every round.
            var recRegions = new Dictionary<ArmorRecommendation, int[]>(candidates.Count);
            foreach (var c in candidates) recRegions[c] = GetCoveredRegions(c);
            if (forced != null)
                foreach (var f in forced)
                    if (!recRegions.ContainsKey(f)) recRegions[f] = GetCoveredRegions(f);

            var chosen = new List<ArmorRecommendation>();
            // A slot is a (body part group, layer) pair. A piece whose slots are all already used
            // is never picked.
            var usedSlots = new HashSet<(BodyPartGroupDef, ApparelLayerDef)>();
            // Sharp armour already stacked in each region; accepting a piece adds its full sharp
            // rating to every region it covers.
            var regionSharp = new float[6];

            // Forced pieces are accepted first, without the compatibility, new-slot or score
            // checks, and their slots and sharp ratings seed the state that the greedy rounds see.
            // A repeated forced entry is skipped.
            if (forced != null)
                foreach (var rec in forced)
                {
                    if (chosen.Contains(rec)) continue;
                    chosen.Add(rec);
                    foreach (var slot in rec.CoveredSlots) usedSlots.Add(slot);
                    foreach (int ri in recRegions[rec]) regionSharp[ri] += rec.SharpRating;
                }

            // Forced candidates are removed so they cannot be picked twice. When nothing was
            // forced the list is still copied, because the loop removes each winner from it.
            var remaining = chosen.Count > 0
                ? new List<ArmorRecommendation>(candidates.Where(c => !chosen.Contains(c)))
                : new List<ArmorRecommendation>(candidates);

            // Each round scores every remaining candidate against the current state and accepts
            // only the single best, so a pick can change the scores of all others for the next
            // round.
            while (remaining.Count > 0)
            {
                ArmorRecommendation? bestRec = null;
                float bestRecScore = float.MinValue;

                foreach (var rec in remaining)
                {
                    bool compatible = true;
                    // Compatibility is checked against every chosen piece using the Human body
                    // def.
                    foreach (var ci in chosen)
                        if (!ApparelUtility.CanWearTogether(ci.ArmorDef, rec.ArmorDef, BodyDefOf.Human)) { compatible = false; break; }
                    if (!compatible) continue;

                    bool addsNewSlot = false;
                    foreach (var slot in rec.CoveredSlots) if (!usedSlots.Contains(slot)) { addsNewSlot = true; break; }
                    if (!addsNewSlot) continue;

                    int[] recR = recRegions[rec];
                    // Coverage-weighted armour discount: each covered region has room
                    // up to the cap plus BluntCapWeight times the piece's blunt rating,
                    // less the sharp already stacked there. The armour part is scaled
                    // by the share of the piece's sharp rating that still fits.
                    float regionCap = cap + BluntCapWeight * rec.BluntRating;
                    float adjustedArmor = 1f;
                    // A piece with no tracked region or no sharp rating keeps its full armour
                    // part. Example: sharp 1.0 and blunt 0.5, covering torso with 1.8 stacked and
                    // arms with 0 stacked, at cap 2.0. regionCap is 2.3, room is min(1, 0.5) +
                    // min(1, 2.3) = 1.5, and adjustedArmor is 1.5 / (1.0 × 2) = 0.75.
                    if (recR.Length > 0 && rec.SharpRating > 0f)
                    {
                        float room = 0f;
                        foreach (int ri in recR) room += Mathf.Min(rec.SharpRating, Mathf.Max(0f, regionCap - regionSharp[ri]));
                        adjustedArmor = room / (rec.SharpRating * recR.Length);
                    }

                    // Only the armour part is scaled by the stacking factor; the bonus part is
                    // added in full, so a piece with utility value can still win when its regions
                    // are already full.
                    float recScore = armorPartScorer(rec) * adjustedArmor + bonusPartScorer(rec);
                    if (recScore > bestRecScore) { bestRecScore = recScore; bestRec = rec; }
                }

                // The loop stops when no candidate is both wearable and new, or when the best
                // score is zero or negative, so pieces that add nothing positive are never taken
                // just to fill slots.
                if (bestRec == null || bestRecScore <= 0f) break;

                // Accepting a piece updates slots and region sharp before the next round, which
                // changes the discount the other candidates receive.
                chosen.Add(bestRec);
                remaining.Remove(bestRec);
                foreach (var slot in bestRec.CoveredSlots) usedSlots.Add(slot);
                foreach (int ri in recRegions[bestRec]) regionSharp[ri] += bestRec.SharpRating;
            }

            return chosen;
        }

        /// <summary>
        /// Two-pass picker for presets. Forced pieces go in first, then pieces whose preset bonus
        /// outweighs their armour at the current slider, in bonus order, and then plain armour in
        /// raw-armour order. Unlike RunGreedy, each list is ordered once and walked without
        /// rescoring, and a piece is taken whenever it passes the filters, with no positive-total
        /// test.
        /// </summary>
        static List<ArmorRecommendation> RunPresetGreedy(
            List<ArmorRecommendation> candidates, PresetCategory preset,
            List<ArmorRecommendation> forced = null)
        {
            // A slider of 0 or below skips the bonus pass entirely; higher values let more bonus
            // pieces in before the armour backfill.
            float slider = preset.Slider;
            float cap = ArmorCap;

            var chosen = new List<ArmorRecommendation>();
            var usedSlots = new HashSet<(BodyPartGroupDef, ApparelLayerDef)>();
            var regionSharp = new float[6];
            var recRegions = new Dictionary<ArmorRecommendation, int[]>(candidates.Count);
            foreach (var c in candidates) recRegions[c] = GetCoveredRegions(c);
            if (forced != null)
                foreach (var f in forced)
                    if (!recRegions.ContainsKey(f)) recRegions[f] = GetCoveredRegions(f);

            // Mirrors the RunGreedy checks, per item: wearable together with the
            // chosen pieces, covers a new body slot, some covered region is still
            // under sharp cap + BluntCapWeight·blunt, and accepting a piece
            // updates the coverage state.

            bool CanWearWithChosen(ArmorRecommendation rec)
            {
                foreach (var ci in chosen)
                    if (!ApparelUtility.CanWearTogether(ci.ArmorDef, rec.ArmorDef, BodyDefOf.Human)) return false;
                return true;
            }

            bool AddsNewSlot(ArmorRecommendation rec)
            {
                foreach (var slot in rec.CoveredSlots) if (!usedSlots.Contains(slot)) return true;
                return false;
            }

            // Unlike RunGreedy's proportional discount, this is a yes/no test in which one covered
            // region below the cap is enough. With blunt 0.5, regionCap is 2.3, so a piece over
            // torso at 2.1 and arms at 2.4 still has room through the torso.
            bool HasArmorRoom(ArmorRecommendation rec)
            {
                int[] recR = recRegions[rec];
                if (recR.Length == 0) return true; // nothing to track; treat as on-target
                float regionCap = cap + BluntCapWeight * rec.BluntRating;
                foreach (int ri in recR) if (regionSharp[ri] < regionCap) return true;
                return false;
            }

            // Accept is the only place where chosen, usedSlots and regionSharp change, so the
            // later checks in both passes see every earlier pick.
            void Accept(ArmorRecommendation rec)
            {
                chosen.Add(rec);
                foreach (var slot in rec.CoveredSlots) usedSlots.Add(slot);
                foreach (int ri in recRegions[rec]) regionSharp[ri] += rec.SharpRating;
            }

            // Forced pieces enter before either pass without compatibility or slot checks;
            // GetBestArmorSetForPreset has already removed their defs from candidates.
            if (forced != null)
                foreach (var rec in forced)
                {
                    if (chosen.Contains(rec)) continue;
                    Accept(rec);
                }

            // Bonus pass first: anything carrying a preset bonus stat where
            // slider * bonus >= (1 - slider) * RawArmorScore is a candidate;
            // these are added greedily by bonus (compatibility + new slot)
            // before the armour backfill.
            if (slider > 0f)
            {
                var bonusCandidates = new List<(ArmorRecommendation Item, float BonusScore)>();
                foreach (var rec in candidates)
                {
                    float bonusScore = RawPresetBonusScore(rec, preset);
                    if (bonusScore <= 0f) continue;
                    float armorScore = RawArmorScore(rec);
                    // Example at slider 0.7: a bonus of 3 against raw armour 5.6 gives 2.1 ≥ 1.68,
                    // so the piece qualifies. At slider 0.5 the same piece gives 1.5 < 2.8 and is
                    // left to the backfill. At slider 1 every piece with a positive bonus
                    // qualifies.
                    if (slider * bonusScore >= (1f - slider) * armorScore)
                        bonusCandidates.Add((rec, bonusScore));
                }
                // Highest bonus first, so the strongest bonus pieces claim contested slots.
                bonusCandidates.Sort((a, b) => b.BonusScore.CompareTo(a.BonusScore));

                foreach (var (rec, _) in bonusCandidates)
                {
                    if (!CanWearWithChosen(rec)) continue;
                    if (!AddsNewSlot(rec)) continue;
                    Accept(rec);
                }
            }

            // Backfill pass: plain armour by raw armour score, with the usual
            // compatibility / new slot filtering plus remaining armour room.
            var backfill = candidates.Where(r => !chosen.Contains(r) && RawArmorScore(r) > 0f)
                .OrderByDescending(RawArmorScore).ToList();
            // The backfill list leaves out pieces already taken in the bonus pass and any with
            // zero raw armour score.
            foreach (var rec in backfill)
            {
                if (!CanWearWithChosen(rec)) continue;
                if (!AddsNewSlot(rec)) continue;
                // Only this pass checks armour room, so bonus pieces are accepted even when their
                // regions are already over the cap.
                if (!HasArmorRoom(rec)) continue;
                Accept(rec);
            }

            return chosen;
        }

        // Enforced armour items (forced picks). Only recommendations with a def
        // and coverage are eligible, one per def. Returns null when there are
        // no enforcements.
        static List<ArmorRecommendation> CollectEnforced(List<ArmorRecommendation> all)
        {
            if (all == null || EnforcementManager.Count == 0) return null;
            var seen = new HashSet<ThingDef>();
            var forced = new List<ArmorRecommendation>();
            foreach (var rec in all)
            {
                if (rec.ArmorDef == null || rec.CoveredSlots.Count == 0) continue;
                if (!EnforcementManager.IsEnforced(rec.ArmorDef)) continue;
                // The first recommendation seen for an enforced def wins, so when several share a
                // def, their order in all decides which one is forced.
                if (seen.Add(rec.ArmorDef)) forced.Add(rec);
            }
            return forced.Count > 0 ? forced : null;
        }

        /// <summary>
        /// Candidates must pass the availability check chosen by requireMaterials, cover at least
        /// one slot, be relevant to the active group and not share a def with a forced piece. Under
        /// the Armor group the armour part is the whole score and the bonus part is 0; under any
        /// other group it is the reverse, so region stacking only matters for Armor. With no group
        /// enabled, nothing is relevant and only forced pieces come back.
        /// </summary>
        public static List<ArmorRecommendation> GetBestArmorSet(List<ArmorRecommendation> all, bool requireMaterials = true, bool enforce = true)
        {
            // The active group's stat weights score the utility part of a
            // candidate's composite score; whether the armour side counts at
            // all is gated by ArmorPartOnly.
            var forced = enforce ? CollectEnforced(all) : null;
            // Forced defs are removed from the candidates so the greedy rounds cannot pick a
            // forced def again.
            var forcedDefs = forced == null ? null : new HashSet<ThingDef>(forced.Select(f => f.ArmorDef));
            return RunGreedy(
                all.Where(r => (requireMaterials ? r.IsFullyAvailable : r.IsCraftableIgnoringMaterials)
                    && r.CoveredSlots.Count > 0 && IsRelevantToActiveGroup(r)
                    && (forcedDefs == null || !forcedDefs.Contains(r.ArmorDef))).ToList(),
                ArmorPartOnly,
                r => ComputeScore(r) - ArmorPartOnly(r),
                forced);
        }

        /// <summary>
        /// Filters like GetBestArmorSet, but relevance is judged against the preset rather than the
        /// active group, and agile presets also drop candidates whose agility score falls below the
        /// cutoff.
        /// </summary>
        public static List<ArmorRecommendation> GetBestArmorSetForPreset(List<ArmorRecommendation> all, PresetCategory preset, bool requireMaterials = true, bool enforce = true)
        {
            bool hasExclusion = preset.ExclusionStats.Count > 0;
            // The cutoff tightens as the slider rises: slider 0 gives -30 and slider 1 gives 0, so
            // at full slider any net penalty to an exclusion stat excludes the piece. Presets
            // without exclusion stats use float.MinValue, and the && skips ComputeAgilityScore for
            // them.
            float cutoff = hasExclusion ? -AgileRefScore * (1f - preset.Slider) : float.MinValue;
            var forced = enforce ? CollectEnforced(all) : null;
            var forcedDefs = forced == null ? null : new HashSet<ThingDef>(forced.Select(f => f.ArmorDef));
            return RunPresetGreedy(all.Where(r =>
                (requireMaterials ? r.IsFullyAvailable : r.IsCraftableIgnoringMaterials) && r.CoveredSlots.Count > 0
                && IsRelevantToPreset(r, preset)
                && (!hasExclusion || ComputeAgilityScore(r, preset) >= cutoff)
                && (forcedDefs == null || !forcedDefs.Contains(r.ArmorDef))).ToList(), preset, forced);
        }

        /// <summary>
        /// Enables the given group and disables every listed group first, so the first-enabled
        /// lookups elsewhere find exactly this group when it is in Groups.
        /// </summary>
        public static void SelectGroup(StatGroup chosen)
        {
            foreach (var g in Groups) g.Enabled = false;
            chosen.Enabled = true;
        }

        /// <summary>
        /// With no group enabled, nothing is relevant. Armour needs any positive rating, heat
        /// included, unlike IsRelevantToPreset. Other needs any positive discovered stat. Any other
        /// group needs one stat whose value matches its weight's sign.
        /// </summary>
        public static bool IsRelevantToActiveGroup(ArmorRecommendation rec)
        {
            var active = Groups.FirstOrDefault(g => g.Enabled);
            if (active == null) return false;
            if (active.IsArmorGroup) return rec.SharpRating > 0 || rec.BluntRating > 0 || rec.HeatRating > 0;
            if (active.IsOtherGroup)
            {
                foreach (var stat in OtherStats)
                    if (rec.UtilStatValues.TryGetValue(stat, out float v) && v > 0f) return true;
                return false;
            }
            foreach (var (stat, weight) in active.ResolvedStats)
                if (rec.UtilStatValues.TryGetValue(stat, out float val) && val * weight > 0f)
                    return true;
            return false;
        }

        /// <summary>
        /// Every stat that any non-armour group or any preset can read, deduplicated and cached on
        /// first use. Both the recipe scan and the owned-apparel builder fill UtilStatValues from
        /// this list.
        /// </summary>
        static List<StatDef> _trackedUtilStats;
        static List<StatDef> TrackedUtilStats => _trackedUtilStats ??=
            Groups.Where(g => !g.IsArmorGroup).SelectMany(g => g.ResolvedStats).Select(t => t.Item1)
                .Concat(Presets.SelectMany(p => p.ResolvedStats).Select(t => t.Item1)).Distinct().ToList();

        /// <summary>
        /// Distinct region indices from the piece's covered slots, so a body part group listed
        /// under several layers counts once. A slot with a null group, or with a defName not in
        /// _bodyPartRegion, adds nothing. No match gives an empty array, which both pickers treat
        /// as untracked.
        /// </summary>
        static int[] GetCoveredRegions(ArmorRecommendation rec)
        {
            var regions = new HashSet<int>();
            foreach (var (bpg, _) in rec.CoveredSlots)
                if (bpg != null && _bodyPartRegion.TryGetValue(bpg.defName, out int r))
                    regions.Add(r);
            if (regions.Count == 0) return Array.Empty<int>();
            var arr = new int[regions.Count];
            regions.CopyTo(arr);
            return arr;
        }

        /// <summary>
        /// Stats named by the regular groups and the presets; an equippedStatOffsets stat outside
        /// this set joins OtherStats. The Other group is left out so discovered stats are not
        /// counted as known.
        /// </summary>
        static HashSet<StatDef> _knownStatDefs;
        static HashSet<StatDef> KnownStatDefs => _knownStatDefs ??=
            new HashSet<StatDef>(Groups.Where(g => !g.IsArmorGroup && !g.IsOtherGroup).SelectMany(g => g.ResolvedStats).Select(t => t.Item1)
                .Concat(Presets.SelectMany(p => p.ResolvedStats).Select(t => t.Item1)));

        /// <summary>
        /// Scans every recipe whose product is apparel and not excluded, builds one recommendation
        /// per recipe, then keeps one per def. A null map counts benches and materials as available
        /// and uses default stuff; research is still checked.
        /// </summary>
        public static List<ArmorRecommendation> GetAllArmorRecommendations(Map map)
        {
            var trackedStats = TrackedUtilStats;
            var results      = new List<ArmorRecommendation>();
            var extraDefs    = new HashSet<StatDef>();
            foreach (var recipe in DefDatabase<RecipeDef>.AllDefsListForReading)
            {
                var def = recipe.ProducedThingDef;
                if (def is not { IsApparel: true }) continue;
                if (ExclusionManager.IsExcluded(def)) continue;

                // A def with a developmental stage filter is kept only when that filter includes
                // Adult; an unset filter counts as None and passes.
                var stage = def.apparel?.developmentalStageFilter ?? DevelopmentalStage.None;
                if (stage != DevelopmentalStage.None && (stage & DevelopmentalStage.Adult) == 0) continue;

                var rec = new ArmorRecommendation
                {
                    ArmorDef = def,
                    Recipe = recipe,
                    ResearchDone = IsResearchDone(recipe),
                    BenchAvailable = map == null || IsBenchAvailable(recipe, map)
                };

                var apparelProps = def.apparel;
                // Each body part group is paired with each layer, so a def with two groups and two
                // layers fills four slots.
                if (apparelProps?.bodyPartGroups != null && apparelProps.layers != null)
                {
                    foreach (var bpg in apparelProps.bodyPartGroups)
                        foreach (var layer in apparelProps.layers)
                            rec.CoveredSlots.Add((bpg, layer));
                }

                ThingDef stuff = null;
                // Stuff-made apparel records both the best stocked stuff and the best stuff
                // overall. Its ratings use the first non-null of stocked, overall best and the
                // def's default, so ratings exist even when nothing is stocked.
                if (def.MadeFromStuff)
                {
                    var bestStuff = GetBestAvailableStuff(def, map);
                    var bestStuffAbstractly = GetBestStuffAbstractly(def);
                    rec.StuffDef = bestStuff;
                    rec.BestPossibleStuffDef = bestStuffAbstractly;

                    // Materials count as available only when a stocked stuff was found and every
                    // fixed cost is covered.
                    bool matAvail     = (map == null || bestStuff != null);
                    bool hasFixedCost = map == null || HasFixedMaterials(def, map);
                    rec.MaterialsAvailable = matAvail && hasFixedCost;

                    stuff = bestStuff ?? bestStuffAbstractly ?? GenStuff.DefaultStuffFor(def);
                }
                else
                {
                    rec.StuffDef = null;
                    rec.BestPossibleStuffDef = null;
                    rec.MaterialsAvailable = map == null || HasFixedMaterials(def, map);
                }

                // Ratings come from the def and the chosen stuff through GetStatValueAbstract,
                // without a concrete item, unlike owned apparel, which reads its own instance.
                rec.SharpRating = def.GetStatValueAbstract(Sharp, stuff);
                rec.BluntRating = def.GetStatValueAbstract(Blunt, stuff);
                rec.HeatRating  = def.GetStatValueAbstract(Heat, stuff);

                // Only tracked stats with a nonzero value are stored, so a missing key means zero.
                foreach (var stat in trackedStats)
                {
                    float statVal = GetStatBase(def, stat);
                    if (statVal != 0f) rec.UtilStatValues[stat] = statVal;
                }

                // Auto-discover any other stats in the apparel's
                // equippedStatOffsets, so modded armour with new stat mods
                // gets covered automatically.
                if (def.equippedStatOffsets != null)
                {
                    foreach (var modifier in def.equippedStatOffsets)
                    {
                        if (modifier.stat == null || modifier.value == 0f) continue;
                        // A stat already filled from the tracked list keeps its GetStatBase value,
                        // which may include a statBases entry; any other stat stores the raw
                        // offset.
                        if (!rec.UtilStatValues.ContainsKey(modifier.stat))
                            rec.UtilStatValues[modifier.stat] = modifier.value;
                        // Unknown stats are collected from every scanned def, even one whose
                        // recommendation is later dropped by the per-def deduplication.
                        if (!KnownStatDefs.Contains(modifier.stat)) extraDefs.Add(modifier.stat);
                    }
                }

                results.Add(rec);
            }

            // OtherStats is replaced before the grouping below is evaluated, because ComputeScore
            // under the Other group reads it while choosing among duplicates. The list is sorted
            // by label, or by defName when the label is empty.
            OtherStats = extraDefs.OrderBy(s => s.label.NullOrEmpty() ? s.defName : s.label).ToList();
            // Several recipes can make the same def. The one kept is fully available if any is,
            // and after that the one ComputeScore ranks highest under the currently enabled group,
            // so the kept recipe can change when the group changes.
            return results
                .GroupBy(r => r.ArmorDef)
                .Select(g => g.OrderByDescending(r => r.IsFullyAvailable).ThenByDescending(r => ComputeScore(r)).First())
                .ToList();
        }

        // Owned apparel, synthesized into the same recommendation shape as
        // crafting ones. Ownership sets every requirement flag (research, bench,
        // materials). Excluded: biocoded, not for adults, and corpse-worn unless
        // includeTainted; forbidden items are kept but flagged.
        static bool TryBuildOwnedApparelRec(Thing t, bool includeTainted, bool isWorn, out ArmorRecommendation rec)
        {
            // Unlike the crafting path, armour ratings come from the item itself through
            // GetStatValue, while utility stats still come from the def.
            rec = null;
            var def = t.def;
            if (def == null || !def.IsApparel) return false;
            if (ExclusionManager.IsExcluded(def)) return false;
            if (t.TryGetComp<CompBiocodable>()?.Biocoded == true) return false;
            // WornByCorpse is read only from Apparel instances; any other thing is never treated
            // as tainted.
            bool tainted = t is Apparel { WornByCorpse: true };
            if (tainted && !includeTainted) return false;
            var stage = def.apparel?.developmentalStageFilter ?? DevelopmentalStage.None;
            if (stage != DevelopmentalStage.None && (stage & DevelopmentalStage.Adult) == 0) return false;

            rec = new ArmorRecommendation
            {
                ArmorDef = def,
                ExistingThing = t,
                StuffDef = t.Stuff,
                ResearchDone = true,
                BenchAvailable = true,
                MaterialsAvailable = true,
                IsTainted = tainted,
                IsWorn = isWorn,
                IsForbidden = t.TryGetComp<CompForbiddable>()?.Forbidden == true
            };

            var apparelProps = def.apparel;
            if (apparelProps?.bodyPartGroups != null && apparelProps.layers != null)
                foreach (var bpg in apparelProps.bodyPartGroups)
                    foreach (var layer in apparelProps.layers)
                        rec.CoveredSlots.Add((bpg, layer));

            rec.SharpRating = t.GetStatValue(Sharp);
            rec.BluntRating = t.GetStatValue(Blunt);
            rec.HeatRating  = t.GetStatValue(Heat);

            // Uses the same tracked-stat and offset fill as the recipe scan, but new offset stats
            // are not added to OtherStats here. They appear in the Other group only if a recipe
            // scan found them.
            foreach (var stat in TrackedUtilStats)
            {
                float statVal = GetStatBase(def, stat);
                if (statVal != 0f) rec.UtilStatValues[stat] = statVal;
            }
            if (def.equippedStatOffsets != null)
                foreach (var modifier in def.equippedStatOffsets)
                    if (modifier.stat != null && modifier.value != 0f
                        && !rec.UtilStatValues.ContainsKey(modifier.stat))
                        rec.UtilStatValues[modifier.stat] = modifier.value;
            return true;
        }

        public static List<ArmorRecommendation> GetOwnedArmorRecommendations(Map map, bool includeTainted)
        {
            var results = new List<ArmorRecommendation>();
            // A null map gives an empty list instead of assuming everything is available, unlike
            // the recipe scan.
            if (map == null) return results;
            foreach (var t in map.listerThings.ThingsInGroup(ThingRequestGroup.Apparel))
                if (TryBuildOwnedApparelRec(t, includeTainted, false, out var rec))
                    results.Add(rec);
            return results;
        }

        // The pawn's actual worn items, one recommendation per worn apparel,
        // keyed by the concrete thing.
        public static List<ArmorRecommendation> GetWornApparelRecommendations(Pawn pawn, bool includeTainted)
        {
            // A null pawn, or a pawn without an apparel tracker, gives an empty list.
            var results = new List<ArmorRecommendation>();
            var worn = pawn?.apparel?.WornApparel;
            if (worn == null) return results;
            foreach (var a in worn)
                if (TryBuildOwnedApparelRec(a, includeTainted, true, out var rec))
                    results.Add(rec);
            return results;
        }

        // Best weapon currently on the map (not biocoded; forbidden ones are
        // flagged), ranked with the same DPS formulas as the crafting queries.
        // Returns a synthesized recommendation keyed by the concrete Thing;
        // Score is the DPS. Null when none.
        public static WeaponRecommendation GetBestOwnedWeapon(Map map, bool ranged, RangedFilter filter = RangedFilter.Any)
        {
            // Returns null for a null map or when no weapon passes the filters.
            if (map == null) return null;
            WeaponRecommendation best = null;
            float bestRank = float.MinValue;
            foreach (var t in map.listerThings.ThingsInGroup(ThingRequestGroup.Weapon))
            {
                var def = t.def;
                if (def == null || ExclusionManager.IsExcluded(def)) continue;
                // The conditional operator binds more loosely than ||. For melee the skip is
                // therefore !IsWeapon || IsRangedWeapon, which keeps only non-ranged weapons; for
                // ranged, anything not ranged is skipped.
                if (ranged ? !def.IsRangedWeapon : !def.IsWeapon || def.IsRangedWeapon) continue;
                if (t.TryGetComp<CompBiocodable>()?.Biocoded == true) continue;
                // isThrown is false whenever ranged is false, so the Thrown filter leaves no melee
                // weapon.
                bool isThrown = ranged && IsThrownWeapon(def);
                if (filter == RangedFilter.Thrown && !isThrown) continue;
                if (filter == RangedFilter.NonThrown && isThrown) continue;

                // Melee uses the live instance's average DPS stat, with the
                // def-based DPS as fallback; ranged uses the ranged DPS formula.
                float score = ranged
                    ? ComputeRangedDPSA(def, t.Stuff)
                    : t.GetStatValue(StatDefOf.MeleeWeapon_AverageDPS);
                if (score <= 0f && !ranged) score = ComputeMeleeDPS(def, t.Stuff);
                // A weapon with no positive DPS still ranks by a thousandth of its base market
                // value, so a value of 500 ranks as 0.5 while Score stays at the zero DPS. Only a
                // strictly higher rank replaces the best, so on a tie the first weapon listed is
                // kept.
                float rank = score > 0f ? score : def.BaseMarketValue * 0.001f;
                if (rank <= bestRank) continue;
                bestRank = rank;
                best = new WeaponRecommendation
                {
                    WeaponDef = def,
                    StuffDef = t.Stuff,
                    ExistingThing = t,
                    Score = score,
                    SecondaryValue = ranged ? GetWeaponRange(def) : 0f,
                    IsRanged = ranged,
                    IsThrown = isThrown,
                    ResearchDone = true,
                    BenchAvailable = true,
                    MaterialsAvailable = true,
                    IsForbidden = t.TryGetComp<CompForbiddable>()?.Forbidden == true,
                    IsPersona = t.TryGetComp<CompBladelinkWeapon>() != null
                };
            }
            return best;
        }

        /// <summary>
        /// Adds the first equippedStatOffsets entry and the first statBases entry for the stat,
        /// each at most once, so an offset of 0.1 and a base of 0.2 give 0.3.
        /// </summary>
        static float GetStatBase(ThingDef def, StatDef stat)
        {
            float val = 0f;
            if (def.equippedStatOffsets != null)
                foreach (var s in def.equippedStatOffsets)
                    if (s.stat == stat) { val += s.value; break; }
            if (def.statBases != null)
                foreach (var s in def.statBases)
                    if (s.stat == stat) { val += s.value; break; }
            return val;
        }

        /// <summary>
        /// Every research project on the recipe, in its prerequisite list and on the product's
        /// recipeMaker must be finished; a null single prerequisite counts as met.
        /// </summary>
        static bool IsResearchDone(RecipeDef recipe)
        {
            if (recipe.researchPrerequisite is { IsFinished: false }) return false;
            if (recipe.researchPrerequisites != null)
                foreach (var rp in recipe.researchPrerequisites)
                    if (!rp.IsFinished) return false;
            var producedDef = recipe.ProducedThingDef;
            if (producedDef?.recipeMaker != null)
            {
                if (producedDef.recipeMaker.researchPrerequisite is { IsFinished: false }) return false;
                if (producedDef.recipeMaker.researchPrerequisites != null)
                    foreach (var rp in producedDef.recipeMaker.researchPrerequisites)
                        if (!rp.IsFinished) return false;
            }
            return true;
        }

        /// <summary>
        /// True when any building def that can run the recipe has at least one colonist-owned
        /// instance on the map.
        /// </summary>
        static bool IsBenchAvailable(RecipeDef recipe, Map map) =>
            recipe.AllRecipeUsers.Any(b => map.listerBuildings.AllBuildingsColonistOfDef(b).Count > 0);

        static ThingDef GetBestAvailableStuff(ThingDef def, Map map)
        {
            // No map counts as unlimited resources.
            if (map == null) return GenStuff.DefaultStuffFor(def);
            // Only stuffs stocked in at least costStuffCount units qualify. Among those,
            // non-last-resort stuffs come first, then the highest armour value using the same 6, 2
            // and 0.5 weights as RawArmorScore.
            int needed = def.costStuffCount;
            return GenStuff.AllowedStuffsFor(def)
                .Where(s => !MaterialExclusionManager.IsExcluded(s))
                .Where(s => map.resourceCounter.GetCount(s) >= needed)
                .OrderBy(IsLastResortStuff) // Last-resort (Gold/Jade/Silver) wins only if nothing else is stocked enough
                .ThenByDescending(s => def.GetStatValueAbstract(Sharp, s) * 6f + def.GetStatValueAbstract(Blunt, s) * 2f + def.GetStatValueAbstract(Heat, s) * 0.5f)
                .FirstOrDefault();
        }

        // Fixed-cost items (flak plates, helmet liners) have no stuff slot;
        // their item costs act as the material check instead.
        static bool HasFixedMaterials(ThingDef def, Map map)
        {
            // A def without a costList needs nothing fixed; otherwise every entry must be stocked
            // in full, so one short item fails the whole check.
            if (def.costList == null) return true;
            return def.costList.All(c => map.resourceCounter.GetCount(c.thingDef) >= c.count);
        }

        /// <summary>
        /// Scans recipes like the armour path, but a weapon needs finished research and a bench
        /// before materials are considered, and only the single best is kept. Stuff-made weapons
        /// pick their stuff by market value, not by DPS.
        /// </summary>
        public static WeaponRecommendation GetBestWeapon(Map map, bool ranged, bool requireMaterials = true, RangedFilter filter = RangedFilter.Any)
        {
            WeaponRecommendation best = null;
            float bestScore = float.MinValue;

            foreach (var recipe in DefDatabase<RecipeDef>.AllDefsListForReading)
            {
                var def = recipe.ProducedThingDef;
                if (def == null) continue;
                if (ExclusionManager.IsExcluded(def)) continue;

                if (ranged ? !def.IsRangedWeapon : !def.IsWeapon || def.IsRangedWeapon) continue;

                bool isThrown = ranged && IsThrownWeapon(def);
                if (filter == RangedFilter.Thrown    && !isThrown)  continue;
                if (filter == RangedFilter.NonThrown &&  isThrown)  continue;

                bool researchDone = IsResearchDone(recipe);
                bool benchAvail   = map == null || IsBenchAvailable(recipe, map);
                if (!researchDone || !benchAvail) continue;

                // Prefer the most valuable stocked stuff; fall back to the best
                // allowed stuff, then the default one.
                ThingDef stuff = null;
                ThingDef bestStuffAbstractly = null;
                bool materialsAvailable;
                if (def.MadeFromStuff)
                {
                    stuff = GetBestWeaponStuff(def, map);
                    bestStuffAbstractly = GetBestWeaponStuffAbstractly(def);
                    bool matAvail     = (map == null || stuff != null);
                    bool hasFixedCost = map == null || HasFixedMaterials(def, map);
                    materialsAvailable = matAvail && hasFixedCost;
                    // The score still needs a stuff when none is stocked, so it falls back to the
                    // best allowed stuff and then to the default one; materialsAvailable has
                    // already recorded the shortage.
                    stuff ??= bestStuffAbstractly ?? GenStuff.DefaultStuffFor(def);
                }
                else
                {
                    materialsAvailable = map == null || HasFixedMaterials(def, map);
                }

                // With requireMaterials false, a weapon the colony cannot afford still competes,
                // flagged through MaterialsAvailable.
                if (requireMaterials && !materialsAvailable) continue;

                float score     = ranged ? ComputeRangedDPSA(def, stuff) : ComputeMeleeDPS(def, stuff);
                // Uses the same market-value fallback as GetBestOwnedWeapon; BestPossibleStuffDef
                // stays null for weapons not made from stuff.
                float rankScore = score > 0f ? score : def.BaseMarketValue * 0.001f;
                if (rankScore <= bestScore) continue;

                bestScore = rankScore;
                best = new WeaponRecommendation
                {
                    WeaponDef = def,
                    StuffDef = stuff,
                    BestPossibleStuffDef = bestStuffAbstractly,
                    Recipe = recipe,
                    Score = score,
                    SecondaryValue = ranged ? GetWeaponRange(def) : 0f,
                    IsRanged = ranged,
                    IsThrown = isThrown,
                    ResearchDone = researchDone,
                    BenchAvailable = benchAvail,
                    MaterialsAvailable = materialsAvailable
                };
            }
            return best;
        }

        // Average DPS shown on weapon cards, computed with the def's default
        // stuff.
        public static float DisplayWeaponDps(ThingDef def, bool ranged)
        {
            // A null def rates 0. Stuff-made weapons use the default stuff, so the card value does
            // not depend on current stock.
            if (def == null) return 0f;
            var stuff = def.MadeFromStuff ? GenStuff.DefaultStuffFor(def) : null;
            if (!ranged)
                return ComputeMeleeDPS(def, stuff);
            return ComputeRangedDPSA(def, stuff);
        }

        /// <summary>
        /// Prefers the AverageDPS stat for the def and stuff. If that throws or is not positive, it
        /// sums power / cooldown over every tool, using 2 when a tool's cooldown is not positive.
        /// Tools of power 9 at 2 and power 12 at 1.5 give 4.5 + 8 = 12.5.
        /// </summary>
        static float ComputeMeleeDPS(ThingDef def, ThingDef stuff)
        {
            try
            {
                float dps = def.GetStatValueAbstract(StatDefOf.MeleeWeapon_AverageDPS, stuff);
                if (dps > 0f) return dps;
            }
            catch {}
            if (def.tools == null) return 0f;
            float raw = 0f;
            foreach (var tool in def.tools)
            {
                float cooldown = tool.cooldownTime > 0f ? tool.cooldownTime : 2f;
                raw += tool.power / cooldown;
            }
            return raw;
        }

        // Ranged DPS: burst damage over the cycle of cooldown + warmup + burst
        // ticks (60 ticks per second), scaled by the mean accuracy over the
        // range bands the weapon reaches.
        static float ComputeRangedDPSA(ThingDef def, ThingDef stuff)
        {
            // Any exception gives 0, as does a weapon without a primary verb, a projectile or
            // positive damage. Example: cooldown 1.5, warmup 1.0, a burst of 3 with 10 ticks
            // between shots and 10 damage give (150 + 20) / 60 ≈ 2.83 s per cycle and 30 / 2.83 ≈
            // 10.59 raw DPS. With range 0 to 30, only the 3, 12 and 25 bands count, and accuracies
            // of 0.7, 0.6 and 0.5 average 60, giving 6.35.
            try
            {
                VerbProperties verbProps = null;
                if (def.Verbs != null)
                    foreach (var v in def.Verbs)
                        if (v.isPrimary) { verbProps = v; break; }
                if (verbProps == null) return 0f;

                var proj = verbProps.defaultProjectile?.projectile;
                if (proj == null) return 0f;
                float projDmgSingle = proj.GetDamageAmount(null);
                if (projDmgSingle <= 0f) return 0f;

                float cooldown    = def.GetStatValueAbstract(StatDefOf.RangedWeapon_Cooldown, stuff);
                float warmup      = verbProps.warmupTime;
                // A burst count below 1 is treated as 1, so a single-shot weapon adds no burst
                // ticks.
                int   burstCount  = Math.Max(verbProps.burstShotCount, 1);
                float burstTicks  = verbProps.ticksBetweenBurstShots;

                float ticksNonBurst = (cooldown + warmup) * 60f;
                // secondsPerCycle below is the cycle in ticks divided by 60, so it is in seconds.
                float burstExtra    = (burstCount - 1) * burstTicks;
                float secondsPerCycle = (ticksNonBurst + burstExtra) / 60f;
                // A non-positive cycle would divide by zero or flip the sign, so it rates 0.
                if (secondsPerCycle <= 0f) return 0f;

                float rawDPS = (projDmgSingle * burstCount) / secondsPerCycle;

                float minR = verbProps.minRange;
                float maxR = verbProps.range;

                float hitSum = 0f;
                int   bands  = 0;
                // A band counts only when its distance lies within the verb's minimum and maximum
                // range. The accuracy stat is a fraction, scaled here to percent.
                if (minR <= 3f  && maxR >= 3f)  { hitSum += def.GetStatValueAbstract(StatDefOf.AccuracyTouch,  stuff) * 100f; bands++; }
                if (minR <= 12f && maxR >= 12f) { hitSum += def.GetStatValueAbstract(StatDefOf.AccuracyShort,  stuff) * 100f; bands++; }
                if (minR <= 25f && maxR >= 25f) { hitSum += def.GetStatValueAbstract(StatDefOf.AccuracyMedium, stuff) * 100f; bands++; }
                if (minR <= 40f && maxR >= 40f) { hitSum += def.GetStatValueAbstract(StatDefOf.AccuracyLong,   stuff) * 100f; bands++; }

                // When no band fits, as with a maximum range below 3, accuracy is taken as 100
                // percent.
                float hitChance = bands > 0 ? hitSum / bands : 100f;
                return (float)Math.Round((rawDPS * hitChance / 100f), 2);
            }
            catch { return 0f; }
        }

        /// <summary>
        /// Range of the first primary verb, or 0 when the def has no verbs or none of them is
        /// primary.
        /// </summary>
        static float GetWeaponRange(ThingDef def)
        {
            var verb = def.Verbs?.FirstOrDefault(v => v.isPrimary);
            return verb?.range ?? 0f;
        }

        /// <summary>
        /// Only the first primary verb decides, and the comparison is exact type equality, so verb
        /// classes derived from Verb_LaunchProjectile do not count as thrown.
        /// </summary>
        public static bool IsThrownWeapon(ThingDef def)
        {
            if (def?.Verbs == null) return false;
            foreach (var verb in def.Verbs)
                if (verb.isPrimary) return verb.verbClass == typeof(Verb_LaunchProjectile);
            return false;
        }

        /// <summary>
        /// Null stuff is never last-resort.
        /// </summary>
        static bool IsLastResortStuff(ThingDef stuff) => stuff != null && _lastResortStuff.Contains(stuff.defName);

        static ThingDef GetBestWeaponStuff(ThingDef def, Map map)
        {
            // No map counts as unlimited resources.
            if (map == null) return GenStuff.DefaultStuffFor(def);
            // Filters like GetBestAvailableStuff, but ranks stocked stuffs by base market value
            // instead of armour value.
            int needed = def.costStuffCount;
            return GenStuff.AllowedStuffsFor(def)
                .Where(s => !MaterialExclusionManager.IsExcluded(s))
                .Where(s => map.resourceCounter.GetCount(s) >= needed)
                .OrderBy(IsLastResortStuff)
                .ThenByDescending(s => s.BaseMarketValue)
                .FirstOrDefault();
        }

        /// <summary>
        /// Best allowed, non-excluded stuff regardless of stock, ranked like GetBestAvailableStuff;
        /// null when no allowed stuff remains after exclusions.
        /// </summary>
        static ThingDef GetBestStuffAbstractly(ThingDef def) =>
            GenStuff.AllowedStuffsFor(def).Where(s => !MaterialExclusionManager.IsExcluded(s))
                .OrderBy(IsLastResortStuff)
                .ThenByDescending(s => def.GetStatValueAbstract(Sharp, s) * 6f + def.GetStatValueAbstract(Blunt, s) * 2f + def.GetStatValueAbstract(Heat, s) * 0.5f)
                .FirstOrDefault();

        /// <summary>
        /// Market-value counterpart of GetBestStuffAbstractly, used for weapons.
        /// </summary>
        static ThingDef GetBestWeaponStuffAbstractly(ThingDef def) =>
            GenStuff.AllowedStuffsFor(def).Where(s => !MaterialExclusionManager.IsExcluded(s))
                .OrderBy(IsLastResortStuff)
                .ThenByDescending(s => s.BaseMarketValue)
                .FirstOrDefault();

        // How many times the recipe can run from current resources alone: the
        // tightest cost ratio across the stuff payment and all fixed costs;
        // 0 when the def has no cost at all.
        public static int MaxCraftableCount(ThingDef def, ThingDef stuffDef, Map map)
        {
            // Each ratio uses integer division, which floors, and counts below 1 are raised to 1
            // so there is no division by zero. Example: 300 stuff at 60 each allows 5 and 10
            // components at 4 each allow 2, so the result is 2. A stuff-made def with no stuffDef
            // gives 0.
            if (def == null || map == null) return 0;
            int max = int.MaxValue;
            if (def.MadeFromStuff)
            {
                if (stuffDef == null) return 0;
                int needed = Mathf.Max(1, def.costStuffCount);
                max = Mathf.Min(max, map.resourceCounter.GetCount(stuffDef) / needed);
            }
            if (def.costList != null)
                foreach (var cost in def.costList)
                {
                    int needed = Mathf.Max(1, cost.count);
                    max = Mathf.Min(max, map.resourceCounter.GetCount(cost.thingDef) / needed);
                }
            if (max != int.MaxValue) return max;
            return 0;
        }

        // Enqueues one craft at the first colony bench that can run the recipe,
        // with the ingredient filter restricted to the chosen stuff. Returns the
        // bench, or null when no bench is available.
        public static Building_WorkTable TryCraftBill(RecipeDef recipe, ThingDef producedDef, ThingDef stuffDef, Map map)
        {
            // Walks the recipe users in order and takes the first colonist-owned
            // Building_WorkTable of the first user def that has one.
            if (recipe == null || map == null) return null;
            Building_WorkTable bench = null;
            foreach (var user in recipe.AllRecipeUsers)
            {
                bench = map.listerBuildings.AllBuildingsColonistOfDef(user)
                    .OfType<Building_WorkTable>().FirstOrDefault();
                if (bench != null) break;
            }
            if (bench == null) return null;

            // A recipe that uses an unfinished thing needs the Uft bill subtype; either bill is
            // then set to repeat a count of 1.
            Bill_Production bill = recipe.UsesUnfinishedThing
                ? new Bill_ProductionWithUft(recipe, null)
                : new Bill_Production(recipe, null);
            bill.repeatCount = 1;
            bill.repeatMode = BillRepeatModeDefOf.RepeatCount;

            // Every allowed stuff is set explicitly and allowed only when it equals stuffDef, so
            // the bill cannot take a different material. With no stuffDef, or a product not made
            // from stuff, the filter is left as created.
            if (stuffDef != null && producedDef != null && producedDef.MadeFromStuff)
                foreach (var st in GenStuff.AllowedStuffsFor(producedDef))
                    bill.ingredientFilter.SetAllow(st, st == stuffDef);

            // The bill goes onto the bench's stack, and the bench is returned as the caller's
            // handle on where the craft was queued.
            bench.billStack.AddBill(bill);
            return bench;
        }
    }
}
