/*
 * Computes minimum and maximum values for stats across the loaded ThingDefs, by category: weapon,
 * apparel, food, drug, medicine, mechanoid and shield. It also provides the single-def stat
 * readers that those scans call. The static constructor runs Scan once. Scan builds a temporary
 * set of recipe-produced defs, passes each category's filter and value reader to the linear
 * min/max scan, stores the result in ValuesRangeByCategory, and then drops the set. PostScan later
 * adds the mechanoid DPS range once. Readers return null when a def has no meaningful value, and
 * the scan skips those defs. With Combat Extended active, damage, DPS and penetration ask its
 * integration first and fall back to vanilla math.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace BelriRen
{
    /// <summary>
    /// RimWorld runs the static constructor of a class with this attribute during startup, after
    /// defs are loaded, so the DefDatabase reads in Scan see the full def set.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class StatRequestWorker
    {
        /// <summary>
        /// Keys of ValuesRangeByCategory. Scan stores one range for each value from RangedDamage
        /// through StoppingPower except MechDPS, which only PostScan adds.
        /// </summary>
        public enum StatCategoryEnum
        {
            /// <summary>
            /// Neither Scan nor PostScan stores a range under None, so indexing the dictionary with
            /// it throws KeyNotFoundException.
            /// </summary>
            None = 0,
            RangedDamage,
            MeleeDamage,
            RangedFlatDamage,
            MeleeFlatDamage,
            RangedArmorPenetration,
            MeleeArmorPenetration,
            /// <summary>
            /// Stored as shots per second from GetFireRate, so a larger value means faster fire.
            /// </summary>
            RangedFireRate,
            /// <summary>
            /// Stored as the average melee cooldown in seconds from GetAttackSpeed, so unlike
            /// RangedFireRate a larger value means slower attacks.
            /// </summary>
            MeleeAttackSpeed,
            RangedWarmup,
            RangedRange,
            FoodNutrient,
            ArmorSharp,
            ArmorBlunt,
            ArmorHeat,
            InsulationCold,
            InsulationHeat,
            /// <summary>
            /// Stored in days, as returned by GetSerumDuration.
            /// </summary>
            SerumDuration,
            MedicalTendQualityMax,
            MedicalPotency,
            MechArmorSharp,
            MechArmorBlunt,
            MechMoveSpeed,
            /// <summary>
            /// The only category that PostScan fills rather than Scan, so it is absent from the
            /// dictionary until PostScan has run.
            /// </summary>
            MechDPS,
            EnergyShieldMax,
            EnergyShieldRechargeRate,
            StoppingPower
        }

        /// <summary>
        /// Shared result table filled by Scan and PostScan. Every category is added with
        /// Dictionary.Add, so running Scan a second time on the same table would throw on the first
        /// duplicate key.
        /// </summary>
        public static Dictionary<StatCategoryEnum, FloatRange> ValuesRangeByCategory = new();

        /// <summary>
        /// Temporary set of ThingDefs that at least one recipe produces. DoCraftableCache builds it
        /// at the start of Scan and PostScan, and both reset it to null at the end, so Craftable is
        /// only usable while one of them runs.
        /// </summary>
        private static Dictionary<ThingDef, bool> craftableCache;

        /// <summary>
        /// Resolved by defName in Scan and left null when no StatDef has that name. In that case
        /// GetArmorPenetration returns null for melee weapons instead of reading the stat.
        /// </summary>
        public static StatDef MeleeWeapon_AverageArmorPenetration;

        /// <summary>
        /// PostScan sets this before doing its work. Only its first call adds MechDPS; later calls
        /// return at once instead of hitting a duplicate key.
        /// </summary>
        public static bool PostScanFinished = false;

        /// <summary>
        /// Non-public instance method of IngestibleProperties found by reflection.
        /// InvokeSpecialDisplayStats calls it with no arguments.
        /// </summary>
        private static readonly MethodInfo specialDisplayStatsMethod;

        /// <summary>
        /// Runs once per program start: it resolves the reflected method, then fills
        /// ValuesRangeByCategory through Scan.
        /// </summary>
        static StatRequestWorker()
        {
            specialDisplayStatsMethod = typeof(IngestibleProperties).GetMethod("SpecialDisplayStats", BindingFlags.NonPublic | BindingFlags.Instance);

            Scan();
        }

        // 빌드 필터가 적용된 상태로 범위 스캔. 이 반환값은 캐싱되지 않음에 유의.
        public static FloatRange GetStatRangeWithPercentiles<T>(Func<T, bool> filter = null, Func<T, float?> valueExtractor = null, float lowerPercentile = 0.05f, float upperPercentile = 0.95f) where T : Def
        {
            // Delegates to GetStatRangeAllLinear with the same filter and extractor. The result is
            // the plain minimum and maximum of the filtered values, with the same (0, 1) fallback
            // when none are found.
            return GetStatRangeAllLinear(filter, valueExtractor);
        }

        /// <summary>
        /// Overrides one or both bounds of a category that is already stored; a null argument keeps
        /// the stored bound. The category must already be present, because the dictionary indexer
        /// throws for a missing key. Example: stored (0.3, 1.6) with min 0 and max null becomes (0,
        /// 1.6).
        /// </summary>
        public static void SetMinMaxCategory(StatCategoryEnum category, float? min, float? max)
        {
            var current = ValuesRangeByCategory[category];

            float finalMin = min ?? current.min;
            float finalMax = max ?? current.max;

            ValuesRangeByCategory[category] = new(finalMin, finalMax);
        }

        /// <summary>
        /// Walks every def of type T once, keeping the running minimum and maximum of the non-null
        /// extracted values. A null filter accepts every def. A null extractor yields null for
        /// every def, which leads to the (0, 1) fallback. Example: extracted values 4, null, 9, 6
        /// give (4, 9); a single value 5 gives (5, 5).
        /// </summary>
        public static FloatRange GetStatRangeAllLinear<T>(Func<T, bool> filter = null, Func<T, float?> valueExtractor = null) where T : Def
        {
            if (filter == null) filter = _ => true;
            if (valueExtractor == null) valueExtractor = _ => null;

            // The bounds start inverted so that the first accepted value replaces both of them.
            FloatRange range = new(float.MaxValue, float.MinValue);
            bool valueFound = false;

            foreach (var item in DefDatabase<T>.AllDefs)
            {
                if (!filter(item)) continue;

                var value = valueExtractor(item);
                if (value == null) continue;

                range.min = Mathf.Min(range.min, value.Value);
                range.max = Mathf.Max(range.max, value.Value);
                valueFound = true;
            }

            // With no accepted value, the inverted start bounds would be returned as is, so a
            // fixed (0, 1) range is used instead.
            if (!valueFound)
            {
                range.min = 0f;
                range.max = 1f;
            }

            return range;
        }

        /// <summary>
        /// True only for defs marked by DoCraftableCache; a def that no recipe produces gives
        /// false. It reads craftableCache directly, so it is only meaningful between
        /// DoCraftableCache and the reset to null at the end of Scan or PostScan.
        /// </summary>
        public static bool Craftable(ThingDef item)
        {
            return craftableCache.TryGetValue(item, out var cached) && cached;
        }

        /// <summary>
        /// Rebuilds the set from every RecipeDef that produces a ThingDef. Several recipes
        /// producing the same def leave a single entry. Only true is ever stored, so absence alone
        /// marks a def as not craftable.
        /// </summary>
        public static void DoCraftableCache()
        {
            craftableCache = new Dictionary<ThingDef, bool>();
            foreach (var item in DefDatabase<RecipeDef>.AllDefs)
            {
                if (item.ProducedThingDef != null && !craftableCache.ContainsKey(item.ProducedThingDef))
                {
                    craftableCache[item.ProducedThingDef] = true;
                }
            }
        }


        /// <summary>
        /// Linear search over all recipes. Returns the first recipe whose product is the given def
        /// and which is available now, or the first matching recipe regardless of availability when
        /// allowNotAvailable is true. Returns null when none matches.
        /// </summary>
        public static RecipeDef ThingCraftableRecipe_any_slow(ThingDef thing, bool allowNotAvailable = false)
        {
            foreach (var def in DefDatabase<RecipeDef>.AllDefs)
            {
                if ((def.AvailableNow || allowNotAvailable) && def.ProducedThingDef != null && def.ProducedThingDef == thing)
                {
                    return def;
                }
            }
            return null;
        }
        /// <summary>
        /// Same test as ThingCraftableRecipe_any_slow, but collects every match in recipe database
        /// order. Returns an empty list, not null, when nothing matches.
        /// </summary>
        public static List<RecipeDef> ThingCraftableRecipe_all_slow(ThingDef thing, bool allowNotAvailable = false)
        {
            List<RecipeDef> result = new List<RecipeDef>();
            foreach (var def in DefDatabase<RecipeDef>.AllDefs)
            {
                if ((def.AvailableNow || allowNotAvailable) && def.ProducedThingDef != null && def.ProducedThingDef == thing)
                {
                    result.Add(def);
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the direct part and the per-second part of a damage pair into one number. A null
        /// pair passes through as null, so the scan skips that def. Example: (10.8, 12) from an
        /// igniting ranged weapon gives 22.8.
        /// </summary>
        private static float? CalcTotalDPS((float shot, float second)? dps)
        {
            return dps != null ? (dps.Value.shot + dps.Value.second) : null;
        }
        /// <summary>
        /// Fills one range per category in a fixed order. Each filter requires Craftable plus a
        /// kind test (ranged, melee, apparel, ingestible, medicine or mechanoid race), and each
        /// value comes from a reader in this class. Damage categories use the summed pair from
        /// CalcTotalDPS, so the fixed fire value counts toward ranged DPS and ranged flat damage of
        /// igniting weapons. Must run only once on the table, because every category is added with
        /// Dictionary.Add.
        /// </summary>
        public static void Scan()
        {
            // Must come first, because every filter below calls Craftable, which reads the set
            // built here.
            DoCraftableCache();
            // Must be resolved before the melee armor penetration category is scanned, because
            // that reader returns null while this stat is null.
            MeleeWeapon_AverageArmorPenetration = DefDatabase<StatDef>.AllDefs.FirstOrDefault(x => x.defName == "MeleeWeapon_AverageArmorPenetration");

            // 공격력
            // 원거리
            ValuesRangeByCategory.Add(StatCategoryEnum.RangedDamage, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsRangedWeapon && Craftable(itemDef),
                valueExtractor: itemDef => CalcTotalDPS(StatRequestWorker.GetDPS(itemDef)),
                lowerPercentile: 0.05f,
                upperPercentile: 0.95f
            ));

            // 근접
            ValuesRangeByCategory.Add(StatCategoryEnum.MeleeDamage, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsMeleeWeapon && Craftable(itemDef),
                valueExtractor: itemDef => CalcTotalDPS(StatRequestWorker.GetDPS(itemDef)),
                lowerPercentile: 0.05f,
                upperPercentile: 0.95f
            ));

            // 대미지
            // 원거리
            ValuesRangeByCategory.Add(StatCategoryEnum.RangedFlatDamage, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsRangedWeapon && Craftable(itemDef),
                valueExtractor: itemDef => CalcTotalDPS(StatRequestWorker.GetDamage(itemDef)),
                lowerPercentile: 0.05f,
                upperPercentile: 0.95f
            ));

            // 근접
            ValuesRangeByCategory.Add(StatCategoryEnum.MeleeFlatDamage, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsMeleeWeapon && Craftable(itemDef),
                valueExtractor: itemDef => CalcTotalDPS(StatRequestWorker.GetDamage(itemDef)),
                lowerPercentile: 0.05f,
                upperPercentile: 0.95f
            ));

            // 관통력
            // 원거리
            ValuesRangeByCategory.Add(StatCategoryEnum.RangedArmorPenetration, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsRangedWeapon && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetArmorPenetration(itemDef),
                lowerPercentile: 0.05f,
                upperPercentile: 0.95f
            ));
            // 근접
            ValuesRangeByCategory.Add(StatCategoryEnum.MeleeArmorPenetration, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsMeleeWeapon && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetArmorPenetration(itemDef),
                lowerPercentile: 0.05f,
                upperPercentile: 0.95f
            ));

            // 공격 간격
            // 원거리
            ValuesRangeByCategory.Add(StatCategoryEnum.RangedFireRate, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsRangedWeapon && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetFireRate(itemDef),
                lowerPercentile: 0.05f,
                upperPercentile: 0.90f
            ));

            // 근접
            ValuesRangeByCategory.Add(StatCategoryEnum.MeleeAttackSpeed, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsMeleeWeapon && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetAttackSpeed(itemDef, null),
                lowerPercentile: 0.05f,
                upperPercentile: 0.95f
            ));

            // 사격 준비
            ValuesRangeByCategory.Add(StatCategoryEnum.RangedWarmup, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsRangedWeapon && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetWarmup(itemDef),
                lowerPercentile: 0.05f,
                upperPercentile: 0.95f
            ));

            // 사거리
            ValuesRangeByCategory.Add(StatCategoryEnum.RangedRange, GetStatRangeWithPercentiles<ThingDef>(
                filter: itemDef => itemDef.IsRangedWeapon && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetRange(itemDef),
                lowerPercentile: 0.05f,
                upperPercentile: 0.95f
            ));

            // 영양분
            ValuesRangeByCategory.Add(StatCategoryEnum.FoodNutrient, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => StatRequestWorker.IsFood(itemDef) && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetNutrition(itemDef)
            ));

            // 방어구
            // 방어율 날카로움
            ValuesRangeByCategory.Add(StatCategoryEnum.ArmorSharp, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => itemDef.IsApparel && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetArmorRating(itemDef, null, stat: StatDefOf.ArmorRating_Sharp)
            ));

            // 방어율 충격
            ValuesRangeByCategory.Add(StatCategoryEnum.ArmorBlunt, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => itemDef.IsApparel && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetArmorRating(itemDef, null, stat: StatDefOf.ArmorRating_Blunt)
            ));

            // 방어율 화염
            ValuesRangeByCategory.Add(StatCategoryEnum.ArmorHeat, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => itemDef.IsApparel && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetArmorRating(itemDef, null, stat: StatDefOf.ArmorRating_Heat)
            ));

            // 보온력
            ValuesRangeByCategory.Add(StatCategoryEnum.InsulationCold, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => itemDef.IsApparel && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetApparelInsulation(itemDef, null, stat: StatDefOf.Insulation_Cold)
            ));

            // 방열력
            ValuesRangeByCategory.Add(StatCategoryEnum.InsulationHeat, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => itemDef.IsApparel && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetApparelInsulation(itemDef, null, stat: StatDefOf.Insulation_Heat)
            ));

            // 약물
            // 효과 지속시간
            ValuesRangeByCategory.Add(StatCategoryEnum.SerumDuration, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => StatRequestWorker.IsFood(itemDef) && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetSerumDuration(itemDef)
            ));

            // 의료효과 품질 최대치
            var qualityRange = GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => itemDef.IsMedicine && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetMedicalTendQualityMax(itemDef)
            );
            // The scanned range covers only medicine defs whose maximum tend quality is positive.
            ValuesRangeByCategory.Add(StatCategoryEnum.MedicalTendQualityMax, qualityRange);
            // Forces the lower bound to 0 and keeps the scanned maximum, so the range starts at
            // zero rather than at the weakest medicine. Example: a scanned (0.7, 1.3) becomes (0,
            // 1.3).
            SetMinMaxCategory(StatCategoryEnum.MedicalTendQualityMax, min: 0f, max: null);


            // 의료효과 효율
            var mediRange = GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => itemDef.IsMedicine && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetMedicalPotency(itemDef)
            );
            ValuesRangeByCategory.Add(StatCategoryEnum.MedicalPotency, mediRange);
            // Same zero lower bound for potency. If the scan found no medicine, the fallback upper
            // bound of 1 is kept, giving (0, 1).
            SetMinMaxCategory(StatCategoryEnum.MedicalPotency, min: 0f, max: null);

            // 유사형강체 전용
            // 방어율 날카로움
            ValuesRangeByCategory.Add(StatCategoryEnum.MechArmorSharp, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => IsCraftableMechanoid(itemDef) && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetArmorRating(itemDef, null, stat: StatDefOf.ArmorRating_Sharp)
            ));

            // 방어율 충격
            ValuesRangeByCategory.Add(StatCategoryEnum.MechArmorBlunt, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => IsCraftableMechanoid(itemDef) && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetArmorRating(itemDef, null, stat: StatDefOf.ArmorRating_Blunt)
            ));

            // 이동 속도
            ValuesRangeByCategory.Add(StatCategoryEnum.MechMoveSpeed, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => IsCraftableMechanoid(itemDef) && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetMoveSpeed(itemDef)
            ));

            // 전기장
            // 에너지 상한
            var maxEnergyRange = GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => (itemDef.IsApparel || IsCraftableMechanoid(itemDef)) && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetShieldMaxEnergy(itemDef)
            );

            // The shield energy filter accepts both apparel and mechanoid races, so worn shields
            // and built-in mechanoid shields share one range.
            ValuesRangeByCategory.Add(StatCategoryEnum.EnergyShieldMax, maxEnergyRange);
            // Lower bound forced to 0 while the largest scanned energy is kept as the upper bound.
            SetMinMaxCategory(StatCategoryEnum.EnergyShieldMax, min: 0f, max: null);

            // 에너지 회복량
            var energyRechargeRange = GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => (itemDef.IsApparel || IsCraftableMechanoid(itemDef)) && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetShieldRechargeRate(itemDef)
            );

            // Uses the same apparel-or-mechanoid filter as the shield energy range above.
            ValuesRangeByCategory.Add(StatCategoryEnum.EnergyShieldRechargeRate, energyRechargeRange);
            // Lower bound forced to 0; only defs that declare a positive recharge rate shaped the
            // upper bound.
            SetMinMaxCategory(StatCategoryEnum.EnergyShieldRechargeRate, min: 0f, max: null);

            // 저지력
            var stoppingPowerRange = GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => itemDef.IsRangedWeapon && Craftable(itemDef),
                valueExtractor: itemDef => StatRequestWorker.GetStoppingPower(itemDef)
            );

            // Only ranged weapons whose projectile has positive stopping power contributed a
            // value.
            ValuesRangeByCategory.Add(StatCategoryEnum.StoppingPower, stoppingPowerRange);
            // Lower bound forced to 0, so a weapon with the smallest stopping power found still
            // sits above the bottom of the range.
            SetMinMaxCategory(StatCategoryEnum.StoppingPower, min: 0f, max: null);

            // Drops the set once the scan is done. PostScan rebuilds it for its own filter.
            craftableCache = null;
        }

        /// <summary>
        /// On its first call only, adds the mechanoid DPS range using
        /// StatMechanoidWorker.GetMechDPS. The craftable set has the same lifetime here as in Scan.
        /// </summary>
        public static void PostScan()
        {
            if (PostScanFinished)
            {
                return;
            }
            // Set before the scan, so any later call, including one made while this scan is still
            // running, returns through the check above.
            PostScanFinished = true;

            // Cannot reuse Scan's set, because Scan resets it to null when it finishes.
            DoCraftableCache();

            // 유사형강체 전용
            // DPS
            ValuesRangeByCategory.Add(StatCategoryEnum.MechDPS, GetStatRangeAllLinear<ThingDef>(
                filter: itemDef => IsCraftableMechanoid(itemDef) && Craftable(itemDef),
                valueExtractor: itemDef => StatMechanoidWorker.GetMechDPS(itemDef)
            ));

            craftableCache = null;
        }

        /// <summary>
        /// Reads stoppingPower from the default projectile of the first non-melee verb. Returns
        /// null when there is no verb, no non-melee verb, no projectile, or a stoppingPower of 0 or
        /// less, so weapons without stopping power stay out of the range.
        /// </summary>
        public static float? GetStoppingPower(ThingDef thing)
        {
            if (thing.Verbs.NullOrEmpty())
            {
                return null;
            }

            VerbProperties verb = thing.Verbs.Where(v => !v.IsMeleeAttack).FirstOrDefault();
            if (verb == null)
            {
                return null;
            }

            float value = verb?.defaultProjectile?.projectile?.stoppingPower ?? 0f;
            if (value > 0)
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Reads the abstract shield max energy only for defs that declare it among their base
        /// stats, so defs that would just get the stat's default are skipped. Non-positive values
        /// also give null.
        /// </summary>
        public static float? GetShieldMaxEnergy(ThingDef thing)
        {
            // EnergyShieldEnergyMax는 '최대'를 의미함 (abstract min-max 아님)
            if (!thing.StatBaseDefined(StatDefOf.EnergyShieldEnergyMax))
            {
                return null;
            }

            float value = thing.GetStatValueAbstract(StatDefOf.EnergyShieldEnergyMax);
            if (value > 0)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Same rule as GetShieldMaxEnergy: the stat must be declared among the base stats and its
        /// value must be positive.
        /// </summary>
        public static float? GetShieldRechargeRate(ThingDef thing)
        {
            if (!thing.StatBaseDefined(StatDefOf.EnergyShieldRechargeRate))
            {
                return null;
            }

            float value = thing.GetStatValueAbstract(StatDefOf.EnergyShieldRechargeRate);
            if (value > 0)
            {
                return value;
            }
            return null;
        }



        /// <summary>
        /// Fixed per-second fire damage, used as the second component of the pair for igniting
        /// ranged weapons in GetRangedFlatDamage and GetRangedDPS. Unless an override is given, it
        /// is not scaled by damage multiplier or burst size.
        /// </summary>
        public static float GetFireDPS() {
            return 12f; // 직접 코드를 확인해보니 12임. 이 이상 올릴 수 있는 방법도 없음.
        }

        public static float GetFireDamage() {
            return 3f; // 직접 코드를 확인해보니 3임. 이 이상 올릴 수 있는 방법도 없음.
        }



        /// <summary>
        /// Returns null only for defs without race properties. Any value, including 0, is returned,
        /// so every creature def that passes the filter counts toward the move speed range.
        /// </summary>
        public static float? GetMoveSpeed(ThingDef thing)
        {
            if (!IsAliveThing(thing)) return null;
            float value = thing.GetStatValueAbstract(StatDefOf.MoveSpeed);
            return value;
        }
        /// <summary>
        /// Returns the abstract bandwidth cost when it is positive, and null otherwise.
        /// </summary>
        public static float? GetBandwidthCostMechanoid(ThingDef thing)
        {
            float value = thing.GetStatValueAbstract(StatDefOf.BandwidthCost);
            if (value > 0)
            {
                return value;
            }
            return null;
        }
        /// <summary>
        /// Tests only whether the def's race is a mechanoid; defs without race properties give
        /// false. Craftability comes from pairing this with Craftable in the Scan filters.
        /// </summary>
        public static bool IsCraftableMechanoid(ThingDef thing)
        {
            return thing.race?.IsMechanoid ?? false;
        }
        /// <summary>
        /// Any def with race properties counts, whatever its race.
        /// </summary>
        public static bool IsAliveThing(ThingDef thing)
        {
            return thing.race != null;
        }

        /// <summary>
        /// Returns null for non-positive values, so defs whose stat resolves to zero stay out of
        /// the range.
        /// </summary>
        public static float? GetMedicalTendQualityMax(ThingDef thing)
        {
            // 여기서는 보건의약품 기준 상한값. 이건 보건의약품 아이템에만 있음. 응급처치 상한이 아니고...
            float value = thing.GetStatValueAbstract(StatDefOf.MedicalQualityMax);
            if (value > 0)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Same positive-only rule, applied to medical potency.
        /// </summary>
        public static float? GetMedicalPotency(ThingDef thing)
        {
            float value = thing.GetStatValueAbstract(StatDefOf.MedicalPotency);
            if (value > 0)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Days the longest hediff given on ingestion lasts; null when none disappears on its own.
        /// </summary>
        public static float? GetSerumDuration(ThingDef thing)
        {
            // Defs that are not ingestible, or that have no outcome list, give null.
            if (thing.ingestible?.outcomeDoers == null)
            {
                return null;
            }
            // For each give-hediff outcome, takes the upper end of its hediff's Disappears comp
            // tick range, using 0 when the comp is missing, then converts the largest value to
            // days. DefaultIfEmpty(0) keeps Max from throwing when there are no give-hediff
            // outcomes. Example at 60000 ticks per day: maxima 30000 and 90000 give 1.5.
            float value = thing.ingestible.outcomeDoers.OfType<IngestionOutcomeDoer_GiveHediff>()
                .Select(x => x.hediffDef?.CompProps<HediffCompProperties_Disappears>()?.disappearsAfterTicks.max ?? 0)
                .DefaultIfEmpty(0).Max() / (float)GenDate.TicksPerDay;
            if (value > 0)
            {
                return value;
            }
            return null;
        }


        /// <summary>
        /// Builds a translated label and a color describing how often a drug can be taken safely.
        /// </summary>
        public static (string text, UnityEngine.Color color) GetSafeDoseIntervalReadout(ThingDef thing)
        {
            IngestionOutcomeDoer_GiveHediff toleranceGiver = DrugStatsUtility.GetToleranceGiver(thing);
            float safeDoseInterval = DrugStatsUtility.GetSafeDoseInterval(thing, 1f);
            // Ratio of the addiction threshold to the tolerance gained per dose; it is 0 when the
            // drug has no tolerance giver.
            float toleranceRatio = toleranceGiver != null ? DrugStatsUtility.GetDrugComp(thing).minToleranceToAddict / toleranceGiver.severity : 0f;
            // Checked first, so a zero interval reads as always safe even when the ratio below is
            // under 1.
            if (safeDoseInterval == 0f)
                return ((string)"AlwaysSafe".Translate(), Assets.ColorGood);
            // A ratio under 1 means one dose's severity already exceeds the addiction threshold.
            // Example: threshold 0.5 and severity 0.8 give 0.625, which reads as never safe. A
            // drug with no tolerance giver also lands here.
            if (toleranceRatio < 1f)
                return ((string)"NeverSafe".Translate(), Assets.ColorBad);
            // Otherwise shows the interval in days with one decimal, in the warning color.
            return ((string)"PeriodDays".Translate(safeDoseInterval.ToString("F1")), Assets.ColorWarning);
        }

        /// <summary>
        /// Medicine never counts. Otherwise returns true when any recipe that adds a hediff
        /// counting as an added part or implant takes this item as an ingredient. It scans every
        /// recipe on each call.
        /// </summary>
        public static bool IsImplant(ThingDef item)
        {
            if (item.IsMedicine) return false;
            return DefDatabase<RecipeDef>.AllDefs.Any(x => x.addsHediff != null && x.addsHediff.countsAsAddedPartOrImplant && x.IsIngredient(item));
        }
        /// <summary>
        /// For each body part def, takes the first matching part on the human body and yields it
        /// along with all parts beneath it. A def with no part on the human body ends the whole
        /// enumeration, so defs after it yield nothing. Overlapping defs yield the same parts more
        /// than once.
        /// </summary>
        public static IEnumerable<BodyPartRecord> PartAndAllPartsUnder(List<BodyPartDef> bpDefs)
        {
            foreach (var bpDef in bpDefs)
            {
                BodyPartRecord bpr = BodyDefOf.Human.GetPartsWithDef(bpDef).FirstOrDefault();
                if (bpr == null) break;
                foreach (var bp in bpr.GetPartAndAllChildParts())
                {
                    yield return bp;
                }
            }
            yield break;
        }

        /// <summary>
        /// Calls the reflected private method on the given instance and casts the result. It
        /// depends on specialDisplayStatsMethod having been found in the static constructor.
        /// </summary>
        public static IEnumerable<StatDrawEntry> InvokeSpecialDisplayStats(IngestibleProperties instance)
        {
            return (IEnumerable<StatDrawEntry>)StatRequestWorker.specialDisplayStatsMethod.Invoke(instance, null);
        }

        /// <summary>
        /// Falls back to the def's default stuff when no material is given, so stuff-made apparel
        /// is measured in that material. Non-positive values give null.
        /// </summary>
        public static float? GetApparelInsulation(ThingDef thing, ThingDef material, StatDef stat)
        {
            material ??= GenStuff.DefaultStuffFor(thing);

            float value = thing.GetStatValueAbstract(stat, material);
            if (value > 0)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Same default-stuff rule as GetApparelInsulation. Non-positive ratings give null, so
        /// apparel without that armor type stays out of the armor ranges.
        /// </summary>
        public static float? GetArmorRating(ThingDef thing, ThingDef material, StatDef stat)
        {
            material ??= GenStuff.DefaultStuffFor(thing);

            float value = thing.GetStatValueAbstract(stat, material);
            if (value > 0)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Returns beauty only when it lies outside -4 to 4. Example: 3 or exactly 4 give null,
        /// while -5 gives -5.
        /// </summary>
        public static float? GetBeautyInterested(ThingDef thing, ThingDef material)
        {
            float value = thing.GetStatValueAbstract(StatDefOf.Beauty, material);
            if (value < -4f || value > 4f)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Returns null unless Royalty is active and the def is ingestible with a maximum satisfied
        /// title. In that case it returns the title's label for both genders.
        /// </summary>
        public static string GetMaxSatisfiedTitle(ThingDef thing)
        {
            if (!ModsConfig.RoyaltyActive)
            {
                return null;
            }
            if (IsFood(thing))
            {
                IngestibleProperties ingestible = thing.ingestible;
                if (ingestible != null)
                {
                    RoyalTitleDef royalTitleDef = ingestible.MaxSatisfiedTitle();
                    if (royalTitleDef != null)
                    {
                        return royalTitleDef.GetLabelCapForBothGenders();
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Any def with ingestible properties counts, drugs included, which is why SerumDuration
        /// uses this filter.
        /// </summary>
        public static bool IsFood(ThingDef thing)
        {
            return thing.ingestible != null;
        }

        /// <summary>
        /// Returns the abstract nutrition when it is positive, and null otherwise.
        /// </summary>
        public static float? GetNutrition(ThingDef thing)
        {
            float value = thing.GetStatValueAbstract(StatDefOf.Nutrition);
            if (value > 0)
            {
                return value;
            }
            return null;
        }


        /// <summary>
        /// Always non-null, unlike most readers here; a mass of 0 is returned as is.
        /// </summary>
        public static float? GetMass(ThingDef thing, ThingDef material)
        {
            return thing.GetStatValueAbstract(StatDefOf.Mass, material);
        }

        /// <summary>
        /// Always non-null; the hit points are computed for the given material.
        /// </summary>
        public static float? GetHitPoints(ThingDef thing, ThingDef material)
        {
            return thing.GetStatValueAbstract(StatDefOf.MaxHitPoints, material);
        }

        /// <summary>
        /// Returns the four accuracy stats in order touch, short, medium, long for ranged weapons,
        /// and null for anything else.
        /// </summary>
        public static (float touch, float @short, float med, float lng)? GetAccuracy(ThingDef thing)
        {
            if (!thing.IsRangedWeapon)
            {
                return null;
            }
            return (
                thing.GetStatValueAbstract(StatDefOf.AccuracyTouch),
                thing.GetStatValueAbstract(StatDefOf.AccuracyShort),
                thing.GetStatValueAbstract(StatDefOf.AccuracyMedium),
                thing.GetStatValueAbstract(StatDefOf.AccuracyLong)
            );
        }

        /// <summary>
        /// Returns the range of the first non-melee verb, even when it is 0.
        /// </summary>
        public static float? GetRange(ThingDef thing)
        {
            if (thing.Verbs.NullOrEmpty())
            {
                return null;
            }
            VerbProperties verb = thing.Verbs.Where(v => !v.IsMeleeAttack).FirstOrDefault();
            if (verb == null)
            {
                return null;
            }
            return verb.range;
        }

        /// <summary>
        /// Only multi-shot bursts return a count; single-shot verbs give null.
        /// </summary>
        public static float? GetBurstShotCount(ThingDef thing)
        {
            if (thing.Verbs.NullOrEmpty())
            {
                return null;
            }
            VerbProperties verb = thing.Verbs.Where(v => !v.IsMeleeAttack).FirstOrDefault();
            if (verb == null)
            {
                return null;
            }
            if (verb.burstShotCount > 1)
            {
                return verb.burstShotCount;
            }
            return null;
        }

        /// <summary>
        /// Returns the warmup of the first non-melee verb in seconds, even when it is 0.
        /// </summary>
        public static float? GetWarmup(ThingDef thing)
        {
            if (thing.Verbs.NullOrEmpty())
            {
                return null;
            }
            VerbProperties verb = thing.Verbs.Where(v => !v.IsMeleeAttack).FirstOrDefault();
            if (verb == null)
            {
                return null;
            }
            return verb.warmupTime;
        }

        /// <summary>
        /// Shots per second over one cycle of cooldown plus the gaps inside a burst, with no warmup
        /// (unlike GetRangedDPS). Example: burst 3, 10 ticks between shots and a cooldown of 1.5 s
        /// give gaps of 20 ticks ≈ 0.33 s, a cycle of ≈ 1.83 s, and a rate of ≈ 1.64.
        /// </summary>
        public static float? GetFireRate(ThingDef thing, Pawn shooter = null)
        {
            if (thing.Verbs.NullOrEmpty())
            {
                return null;
            }
            VerbProperties verb = thing.Verbs.Where(v => !v.IsMeleeAttack).FirstOrDefault();
            if (verb == null)
            {
                return null;
            }
            float cooldownTime = thing.GetStatValueAbstract(StatDefOf.RangedWeapon_Cooldown);
            int burstShotCount = verb.burstShotCount;
            int ticksBetweenBurstShots = verb.ticksBetweenBurstShots;

            // A burst of n shots has n - 1 gaps, because the first shot does not wait.
            float cycleSeconds = cooldownTime + GenTicks.TicksToSeconds((burstShotCount - 1) * ticksBetweenBurstShots);

            float value = (float)burstShotCount / cycleSeconds;

            // Rates of 0.01 or less return 0 rather than null, so such weapons still count toward
            // the RangedFireRate range.
            if (value > 0.01f)
            {
                return value;
            }
            return 0f;
        }

        // 가만 보니까 이거 초당 발사수인데 Cooldown이 많으니까 (connectable weapon) 그냥 초당 발사수라고 하자.
        public static TaggedString GetFireRateExpl(ThingDef thing, Pawn shooter = null)
        {
            // Repeats the GetFireRate calculation, then colors each part separately: burst size,
            // cooldown, total burst time and shots per second. A def without a non-melee verb
            // gives a null result.
            if (thing.Verbs.NullOrEmpty())
            {
                return null;
            }
            VerbProperties verb = thing.Verbs.Where(v => !v.IsMeleeAttack).FirstOrDefault();
            if (verb == null)
            {
                return null;
            }
            float cooldownTime = thing.GetStatValueAbstract(StatDefOf.RangedWeapon_Cooldown);
            int burstShotCount = verb.burstShotCount;
            int ticksBetweenBurstShots = verb.ticksBetweenBurstShots;

            float timeTick = GenTicks.TicksToSeconds((burstShotCount - 1) * ticksBetweenBurstShots);

            float cycleSeconds = cooldownTime + timeTick;

            float value = (float)burstShotCount / cycleSeconds;

            var r = Assets.ColorString($"{"BurstShotCount".Translate()} ({burstShotCount})", "ffa6c1");
            var y = Assets.ColorString($"{"CooldownReload".Translate()} ({cooldownTime:F1} {"SecondShort".Translate()})", "bceafa");
            var g = Assets.ColorString($"{"WeaponTotalBurstTime".Translate()} ({timeTick:F1} {"SecondShort".Translate()})", "ffe7b9");
            var b = Assets.ColorString(value.ToString("F1") + " " + "ShotPerSecondShort".Translate(), "e9f7be");

            // The translation receives burst, cooldown, burst time and rate as its four arguments,
            // in that order.
            return "WeaponFireRateTooltip".Translate(r, y, g, b);
        }

        /// <summary>
        /// Averages the melee cooldown over all melee verb and tool pairs, using default stuff when
        /// no material is given. For tech hediff defs the pairs come from the hediff's verb giver
        /// through GetVerbsAndTools. Example: cooldowns of 2.0 and 1.6 average to 1.8.
        /// </summary>
        public static float? GetAttackSpeed(ThingDef thing, ThingDef material)
        {
            material ??= GenStuff.DefaultStuffFor(thing);
            GetVerbsAndTools(thing, out var verbsVE, out var toolsVE);
            var allVerbProperties = VerbUtility.GetAllVerbProperties(verbsVE, toolsVE);

            var meleeVerbProperties = allVerbProperties.Where(x => x.verbProps.IsMeleeAttack);

            float totalCooldown = 0f;
            foreach (var item in meleeVerbProperties)
            {
                Tool tool = item.tool;
                VerbProperties verb = item.verbProps;
                float cooldown = verb.AdjustedCooldown(tool, null, thing, material);
                totalCooldown += cooldown;
            }
            return totalCooldown / meleeVerbProperties.Count();
        }

        // HospitalityTweaks - TweakExtraStats.cs 참고
        private static void GetVerbsAndTools(ThingDef def, out List<VerbProperties> verbs, out List<Tool> tools)
        {
            // Starts from the def's own verbs and tools. It replaces both only for tech hediff
            // defs whose added hediff has a verb giver comp, so installable parts report the
            // attacks their hediff grants.
            verbs = def.Verbs;
            tools = def.tools;
            if (!def.isTechHediff)
            {
                return;
            }
            HediffDef techHediff = FindTechHediffHediff(def);
            if (techHediff != null)
            {
                HediffCompProperties_VerbGiver verbGiver = techHediff.CompProps<HediffCompProperties_VerbGiver>();
                if (verbGiver != null)
                {
                    verbs = verbGiver.verbs;
                    tools = verbGiver.tools;
                }
            }
        }

        /// <summary>
        /// Returns the first recipe, in database order, that adds a hediff and takes this def as an
        /// ingredient, or null when none does. On null, GetVerbsAndTools keeps the def's own lists.
        /// </summary>
        private static HediffDef FindTechHediffHediff(ThingDef techHediff)
        {
            List<RecipeDef> allRecipes = DefDatabase<RecipeDef>.AllDefsListForReading;
            for (int i = 0; i < allRecipes.Count; i++)
            {
                if (allRecipes[i].addsHediff != null && allRecipes[i].IsIngredient(techHediff))
                {
                    return allRecipes[i].addsHediff;
                }
            }
            return null;
        }

        /// <summary>
        /// Direct damage pair. Ranged weapons use the CE integration's value when CE is active and
        /// that value is non-null, and GetRangedFlatDamage otherwise. Melee weapons give their
        /// strongest single hit with 0 per second. Any other def gives null.
        /// </summary>
        public static (float shot, float second)? GetDamage(ThingDef thing, ThingDef material = null, ThingDef ammo = null)
        {
            if (thing.IsRangedWeapon)
            {
                // CE
                if (ModIntegration.CombatExtendedActive)
                {
                    var ceFlat = CombatExtendedIntegration.GetRangedWeaponFlatDamage(thing, ammo);
                    if (ceFlat != null)
                    {
                        return ceFlat;
                    }
                }
                return GetRangedFlatDamage(thing);
            }
            if (thing.IsMeleeWeapon)
            {
                return (GetMaxMeleeAttackDamage(thing, material), 0);
            }
            return null;
        }

        /// <summary>
        /// DPS pair with the same CE-first fallback for ranged weapons. Melee weapons read the
        /// average DPS stat with the given material, which is passed on even when null, unlike
        /// GetAttackSpeed.
        /// </summary>
        public static (float shot, float second)? GetDPS(ThingDef thing, ThingDef material = null, ThingDef ammo = null)
        {
            if (thing.IsRangedWeapon)
            {
                // CE
                if (!ModIntegration.CombatExtendedActive)
                {
                    // Passes no shooter and no override, so the vanilla formula uses an aiming
                    // delay factor of 1 and the projectile's own damage.
                    return GetRangedDPS(thing, null, null);
                }

                var ceDps = CombatExtendedIntegration.GetRangedWeaponDPS(thing, ammo);
                if (ceDps != null)
                {
                    return ceDps;
                }
                return GetRangedDPS(thing, null, null);
            }
            if (thing.IsMeleeWeapon)
            {
                return (thing.GetStatValueAbstract(StatDefOf.MeleeWeapon_AverageDPS, material), 0);
            }
            return null;
        }

        // 근접
        public static float GetMaxMeleeAttackDamage(ThingDef weapon, ThingDef stuff = null)
        {
            // A null weapon, or one without melee attacks, gives 0 rather than null.
            if (weapon == null)
            {
                return 0f;
            }
            GetVerbsAndTools(weapon, out var verbsVE, out var toolsVE);
            var allVerbProperties = VerbUtility.GetAllVerbProperties(verbsVE, toolsVE);

            var meleeVerbProperties = allVerbProperties.Where(x => x.verbProps.IsMeleeAttack);
            if (!meleeVerbProperties.Any())
            {
                return 0f;
            }

            // Keeps the largest AdjustedMeleeDamageAmount over all melee verb and tool pairs, so
            // the result is the strongest single attack, not an average. Example: 9, 12 and 7 give
            // 12.
            float maxDamage = 0f;
            foreach (var item in meleeVerbProperties)
            {
                Tool tool = item.tool;
                VerbProperties verb = item.verbProps;
                float damage = verb.AdjustedMeleeDamageAmount(tool, null, weapon, stuff);
                if (damage > maxDamage)
                {
                    maxDamage = damage;
                }
            }
            return maxDamage;
        }

        // 원거리
        public static (float shot, float second)? GetRangedFlatDamage(ThingDef thing)
        {
            // Expects the verb list to contain a primary verb, because First throws otherwise.
            // Projectile damage counts only when its damage def harms health, and is then scaled
            // by the weapon's damage multiplier. Example: damage 11, multiplier 1.2 and an
            // igniting weapon give (13.2, 12).
            if (thing.Verbs.NullOrEmpty())
            {
                return null;
            }
            VerbProperties primaryVerb = thing.Verbs.First(x => x.isPrimary);
            float damageShot = 0f;
            if (primaryVerb.defaultProjectile?.projectile.damageDef != null && primaryVerb.defaultProjectile.projectile.damageDef.harmsHealth)
            {
                damageShot = primaryVerb.defaultProjectile.projectile.GetDamageAmount(null);
            }
            float dmgMult = thing.GetStatValueAbstract(StatDefOf.RangedWeapon_DamageMultiplier);
            float scaledDamageShot = damageShot * dmgMult;

            float damageSecond = 0f;
            if (IsIgnitingWeapon(thing))
            {
                damageSecond += GetFireDPS();
            }

            return (scaledDamageShot, damageSecond);
        }

        // 원거리
        public static (float shot, float second)? GetRangedDPS(ThingDef thing, Pawn shooter = null, float? overrideShotDamage = null, float? overrideSecondDamage = null)
        {
            // Returns per-shot damage times the multiplier times the burst, divided by one full
            // cycle of scaled warmup, cooldown and burst gaps. The second part is the fixed fire
            // value for igniting weapons. Like GetRangedFlatDamage, it expects a primary verb.
            if (thing.Verbs.NullOrEmpty())
            {
                return null;
            }
            VerbProperties primaryVerb = thing.Verbs.First(x => x.isPrimary);
            float damageShot = 0f;
            if (primaryVerb.defaultProjectile?.projectile.damageDef != null && primaryVerb.defaultProjectile.projectile.damageDef.harmsHealth)
            {
                damageShot = primaryVerb.defaultProjectile.projectile.GetDamageAmount(null);
            }
            if (overrideShotDamage != null)
            {
                damageShot = overrideShotDamage.Value;
            }

            float dmgMult = thing.GetStatValueAbstract(StatDefOf.RangedWeapon_DamageMultiplier);
            VerbProperties verb = thing.Verbs.Where(v => !v.IsMeleeAttack).FirstOrDefault();
            if (verb == null)
            {
                return null;
            }
            float warmupTime = verb.warmupTime;
            float cooldownTime = thing.GetStatValueAbstract(StatDefOf.RangedWeapon_Cooldown);
            int burstShotCount = verb.burstShotCount;
            int ticksBetweenBurstShots = verb.ticksBetweenBurstShots;
            // Without a shooter the factor is 1, so warmup counts at its base value.
            float aimingDelayFactor = shooter != null ? shooter.GetStatValue(StatDefOf.AimingDelayFactor) : 1f;

            // Example: warmup 1.0, cooldown 1.5, burst 3 and 8 ticks between shots give gaps of 16
            // ticks ≈ 0.27 s and a cycle of ≈ 2.77 s. With damage 10 and multiplier 1, shotDps is
            // 30 / 2.77 ≈ 10.8.
            float cycleSeconds = (warmupTime * aimingDelayFactor) + cooldownTime + GenTicks.TicksToSeconds((burstShotCount - 1) * ticksBetweenBurstShots);

            float shotDps = (damageShot * dmgMult * burstShotCount) / cycleSeconds;
            float secondDamage = 0f;
            if (IsIgnitingWeapon(thing))
            {
                secondDamage += GetFireDPS();
            }

            // An override second value is treated like per-shot damage: it is scaled by
            // multiplier, burst and cycle, and it replaces the fixed fire value.
            if (overrideSecondDamage != null)
            {
                secondDamage = overrideSecondDamage.Value;
                secondDamage = (secondDamage * dmgMult * burstShotCount) / cycleSeconds;
            }

            // Shot DPS of 0.1 or less returns (0, 0), dropping any fire part. Because that pair is
            // not null, it still enters the damage ranges as 0.
            if (shotDps > 0.1f)
            {
                return (shotDps, secondDamage);
            }
            return (0,0);
        }

        /// <summary>
        /// True when any verb has a fire-attach chance curve or a positive beam fire chance, or
        /// when the def is one of the listed defNames. Defs without verbs give false.
        /// </summary>
        public static bool IsIgnitingWeapon(ThingDef thing)
        {
            if (thing.Verbs.NullOrEmpty())
            {
                return false;
            }
            foreach (var v in thing.Verbs)
            {
                if (v.flammabilityAttachFireChanceCurve != null || v.beamChanceToAttachFire > 0f)
                {
                    return true;
                }
            }
            // 직접 defName 해주는 건 좀 그렇긴 한데... VVE는 없고 CE에는 있다. 별수없다
            if (thing.defName == "Weapon_GrenadeMolotov" || thing.defName == "Gun_IncendiaryLauncher" || thing.defName == "Gun_BeamGraser" || thing.defName == "Gun_InfernoCannon" || thing.defName == "Gun_MiniFlameblaster")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Non-weapons give null. Ranged weapons with CE active return the first positive value,
        /// checking pullet and then shell. Otherwise a ranged weapon returns its primary
        /// projectile's penetration when that projectile harms health. Melee weapons are read only
        /// when the stat def was resolved: the average penetration stat with the material, or, with
        /// CE active, the integration's GetMeleeDPS result when it is non-null.
        /// </summary>
        public static float? GetArmorPenetration(ThingDef thing, ThingDef material = null, ThingDef ammo = null)
        {
            if (!thing.IsWeapon)
            {
                return null;
            }

            if (thing.IsRangedWeapon)
            {
                if (ModIntegration.CombatExtendedActive)
                {
                    var cePenetration = CombatExtendedIntegration.GetRangedWeaponArmorPenetration(thing, ammo);
                    if (cePenetration != null)
                    {
                        if (cePenetration.Value.pullet > 0)
                        {
                            return cePenetration.Value.pullet;
                        }
                        if (cePenetration.Value.shell > 0)
                        {
                            return cePenetration.Value.shell;
                        }
                    }
                }

                if (thing.Verbs.NullOrEmpty())
                {
                    return null;
                }
                // Expects a primary verb, as GetRangedFlatDamage does.
                VerbProperties primaryVerb = thing.Verbs.First(x => x.isPrimary);

                if (primaryVerb.defaultProjectile?.projectile.damageDef != null && primaryVerb.defaultProjectile.projectile.damageDef.harmsHealth)
                {
                    return primaryVerb.defaultProjectile.projectile.GetArmorPenetration(null);
                }
            }
            else if (thing.IsMeleeWeapon && MeleeWeapon_AverageArmorPenetration != null)
            {
                // Without CE, the vanilla stat is read directly with the given material.
                if (!ModIntegration.CombatExtendedActive)
                {
                    return thing.GetStatValueAbstract(MeleeWeapon_AverageArmorPenetration, material);
                }

                var cePenetration = CombatExtendedIntegration.GetMeleeDPS(thing, material);
                if (cePenetration != null)
                {
                    return cePenetration;
                }
                return thing.GetStatValueAbstract(MeleeWeapon_AverageArmorPenetration, material);
            }
            // Reached by ranged weapons whose primary projectile does no health damage, and by
            // melee weapons when the stat def is null.
            return null;
        }
    }
}
