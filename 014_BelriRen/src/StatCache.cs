/*
 * Builds the list of stat rows shown for one product and draws each row. CacheFor picks rows by
 * the kind of product: ranged or melee weapon (never both), then apparel, food, medicine and
 * craftable mechanoid. It ends with hit points and mass for every product. AddBar drops any stat
 * without a number, so missing figures leave no gap. Two caches can be paired through FindSame,
 * and Compare marks each pair better or worse for the colouring in Draw. QueryMaximize rebuilds a
 * whole cache for each candidate material to find the best one for a single stat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using static BelriRen.StatRequestWorker;

namespace BelriRen;

/// <summary>
/// The stat records shown for one product made of one material (and, under Combat Extended, one
/// ammo).
/// </summary>
public class StatCache
{
    /// <summary>
    /// The list order is the drawing order, since DrawSelection draws AllStats from first to last.
    /// </summary>
    public List<StatRecord> AllStats = new List<StatRecord>();

    /// <summary>
    /// Builds a new cache on every call and keeps nothing between calls, so each call does the full
    /// work again.
    /// </summary>
    public static StatCache CacheFor(ThingDef product, ThingDef stuff, ThingDef ammo)
    {
        var cache = new StatCache();
        var stats = cache.AllStats;

        // The else-if means a product that counts as ranged never gets the melee rows.
        if (product.IsRangedWeapon)
        {
            // Total turns the pair into one number and keeps null as null, so AddBar then adds no
            // DPS bar.
            if (Settings.ShowDPS)
                AddBar(stats, StatCategoryEnum.RangedDamage, "StatDPS".Translate(), Total(GetDPS(product, stuff, ammo)), Assets.ColorAndIconStatDamage);
            if (Settings.ShowFlatDamageForRanged)
                AddBar(stats, StatCategoryEnum.RangedFlatDamage, "StatDamage".Translate(), Total(GetDamage(product, stuff, ammo)), Assets.ColorAndIconStatFlatDamage);
            // These rows have no setting of their own, but AddBar still skips any value that comes
            // back null or NaN.
            AddBar(stats, StatCategoryEnum.RangedArmorPenetration, "StatArmorPenetration".Translate(), GetArmorPenetration(product, stuff, ammo), Assets.ColorAndIconStatArmorPen, ModIntegration.ArmorUnits);
            AddBar(stats, StatCategoryEnum.RangedFireRate, "StatFireRate".Translate(), GetFireRate(product), Assets.ColorAndIconStatAttackSpeed);
            AddBar(stats, StatCategoryEnum.RangedWarmup, "StatWarmup".Translate(), GetWarmup(product), Assets.ColorAndIconStatCooldown2, Assets.SecondsFormat);
            AddBar(stats, StatCategoryEnum.RangedRange, "StatRange".Translate(), GetRange(product), Assets.ColorAndIconStatRange);
            if (Settings.ShowStoppingPower)
                AddBar(stats, StatCategoryEnum.StoppingPower, "StoppingPowerShort".Translate(), GetStoppingPower(product), Assets.ColorAndIconStatStoppingPower);
            // The ammo row is added only when Combat Extended is active and lists ammo for this
            // weapon.
            if (ModIntegration.CombatExtendedActive && CombatExtendedIntegration.GetAmmoDefs(product) != null)
                stats.Add(new StatRecordCEAmmo(product));
            // The value is NaN on purpose for a yes/no row: Compare then skips it, and the row
            // shows only the translated word.
            if (ModIntegration.VEFActive && Settings.ShowUsableWithShieldsInfo)
                stats.Add(new StatRecordText(StatCategoryEnum.None, "VanillaFactionsExpanded.UsableWithShield".Translate(), float.NaN, VanillaExpandedFrameworkIntegration.UsableWithShields(product) ? "Yes".Translate() : "No".Translate(), Assets.ColorAndIconStatFeature, null));
        }
        else if (product.IsMeleeWeapon)
        {
            if (Settings.ShowDPS)
                AddBar(stats, StatCategoryEnum.MeleeDamage, "StatDPS".Translate(), Total(GetDPS(product, stuff)), Assets.ColorAndIconStatDamage);
            if (Settings.ShowFlatDamageForMelee)
                AddBar(stats, StatCategoryEnum.MeleeFlatDamage, "StatDamage".Translate(), Total(GetDamage(product, stuff)), Assets.ColorAndIconStatFlatDamage);
            AddBar(stats, StatCategoryEnum.MeleeArmorPenetration, "StatArmorPenetration".Translate(), GetArmorPenetration(product, stuff), Assets.ColorAndIconStatArmorPen, ModIntegration.ArmorUnits);
            AddBar(stats, StatCategoryEnum.MeleeAttackSpeed, "StatAttackSpeed".Translate(), GetAttackSpeed(product, stuff), Assets.ColorAndIconStatAttackSpeed, Assets.SecondsFormat);
        }

        // This is a separate if rather than an else-if, so a product that is both a weapon and
        // apparel gets both sets of rows.
        if (product.IsApparel)
        {
            AddBar(stats, StatCategoryEnum.ArmorSharp, StatDefOf.ArmorRating_Sharp.LabelCap, GetArmorRating(product, stuff, StatDefOf.ArmorRating_Sharp), Assets.ColorAndIconStatArmorSharp, ModIntegration.ArmorUnits);
            AddBar(stats, StatCategoryEnum.ArmorBlunt, StatDefOf.ArmorRating_Blunt.LabelCap, GetArmorRating(product, stuff, StatDefOf.ArmorRating_Blunt), Assets.ColorAndIconStatArmorBlunt, ModIntegration.ArmorUnits);
            AddBar(stats, StatCategoryEnum.ArmorHeat, StatDefOf.ArmorRating_Heat.LabelCap, GetArmorRating(product, stuff, StatDefOf.ArmorRating_Heat), Assets.ColorAndIconStatArmorHeat, ModIntegration.ArmorUnits);
            AddBar(stats, StatCategoryEnum.InsulationCold, StatDefOf.Insulation_Cold.LabelCap, GetApparelInsulation(product, stuff, StatDefOf.Insulation_Cold), Assets.ColorAndIconStatCold);
            AddBar(stats, StatCategoryEnum.InsulationHeat, StatDefOf.Insulation_Heat.LabelCap, GetApparelInsulation(product, stuff, StatDefOf.Insulation_Heat), Assets.ColorAndIconStatWarm);
            AddBar(stats, StatCategoryEnum.EnergyShieldMax, StatDefOf.EnergyShieldEnergyMax.LabelCap, GetShieldMaxEnergy(product), Assets.ColorAndIconStatEnergyBarrier);
            AddBar(stats, StatCategoryEnum.EnergyShieldRechargeRate, StatDefOf.EnergyShieldRechargeRate.LabelCap, GetShieldRechargeRate(product), Assets.ColorAndIconStatEnergyBarrierRecharge);
        }

        if (IsFood(product))
        {
            AddBar(stats, StatCategoryEnum.FoodNutrient, StatDefOf.Nutrition.LabelCap, GetNutrition(product), Assets.ColorAndIconStatNutrition);
            AddBar(stats, StatCategoryEnum.SerumDuration, "StatSerumDuration".Translate(), GetSerumDuration(product), Assets.ColorAndIconStatSerumDuration);
        }

        if (product.IsMedicine)
        {
            // Shown as percentages, so a raw 0.7 reads as 70%.
            AddBar(stats, StatCategoryEnum.MedicalTendQualityMax, StatDefOf.MedicalQualityMax.LabelCap, GetMedicalTendQualityMax(product), Assets.ColorAndIconStatMedicine, v => v.ToStringPercent());
            AddBar(stats, StatCategoryEnum.MedicalPotency, StatDefOf.MedicalPotency.LabelCap, GetMedicalPotency(product), Assets.ColorAndIconStatMedicine2, v => v.ToStringPercent());
        }

        if (IsCraftableMechanoid(product))
        {
            // Mechanoids have no material, so null stuff is passed for their armour.
            AddBar(stats, StatCategoryEnum.MechArmorSharp, StatDefOf.ArmorRating_Sharp.LabelCap, GetArmorRating(product, null, StatDefOf.ArmorRating_Sharp), Assets.ColorAndIconStatArmorSharp, ModIntegration.ArmorUnits);
            AddBar(stats, StatCategoryEnum.MechArmorBlunt, StatDefOf.ArmorRating_Blunt.LabelCap, GetArmorRating(product, null, StatDefOf.ArmorRating_Blunt), Assets.ColorAndIconStatArmorBlunt, ModIntegration.ArmorUnits);
            AddBar(stats, StatCategoryEnum.MechMoveSpeed, StatDefOf.MoveSpeed.LabelCap, GetMoveSpeed(product), Assets.ColorAndIconStatMoveSpeed);
            // Uses the average melee DPS of the mech's tools from StatMechanoidWorker, not the
            // weapon DPS used above.
            if (Settings.ShowFlatDamageForMech)
                AddBar(stats, StatCategoryEnum.MechDPS, "StatDPS".Translate(), StatMechanoidWorker.GetMechDPS(product), Assets.ColorAndIconStatDamage);
        }

        // Hit points and mass are added for every product. When a value is missing, valueRaw is
        // NaN so no comparison colours the row, while its text still shows the formatted 0.
        stats.Add(new StatRecordText(StatCategoryEnum.None, StatDefOf.MaxHitPoints.LabelCap, GetHitPoints(product, stuff) ?? float.NaN, Assets.PrettyFormatValue(GetHitPoints(product, stuff) ?? 0f), Assets.ColorAndIconStatHP, null));
        stats.Add(new StatRecordText(StatCategoryEnum.None, StatDefOf.Mass.LabelCap, GetMass(product, stuff) ?? float.NaN, Assets.PrettyFormatValueAllowSmall(GetMass(product, stuff) ?? 0f), Assets.ColorAndIconStatMass, null));
        return cache;
    }

    /// <summary>
    /// Adds the two parts of the pair, so (12, 3) gives 15. A null input gives null.
    /// </summary>
    static float? Total((float shot, float second)? value) => value == null ? null : value.Value.shot + value.Value.second;

    /// <summary>
    /// A bar is added only for a value; its range is the category's range over all craftable
    /// things.
    /// </summary>
    static void AddBar(List<StatRecord> stats, StatCategoryEnum category, string label, float? value, (Color, Texture2D) colorAndIcon, Func<float, string> format = null)
    {
        // A missing value and a NaN value are treated the same: no bar.
        if (value == null || float.IsNaN(value.Value))
            return;
        // A category with no known range falls back to 0 up to max(1, value). A value of 0.4 gets
        // the range 0..1 and fills 40%. A value of 7 gets 0..7 and fills the whole bar.
        var range = ValuesRangeByCategory.TryGetValue(category, out var r) ? r : new FloatRange(0f, Mathf.Max(1f, value.Value));
        // The label is also the tooltip. When no format is given, valueText stays null and Draw
        // formats the raw value itself.
        stats.Add(new StatRecordBar(category, label, value.Value, format?.Invoke(value.Value), colorAndIcon, range, label));
    }

    /// <summary>
    /// Finds the row in this cache that matches another cache's row by runtime type, category and
    /// label, or null when there is none. Two caches' rows can be paired this way before Compare.
    /// </summary>
    public StatRecord FindSame(StatRecord record) => AllStats.FirstOrDefault(x => x.GetType() == record.GetType() && x.category == record.category && x.label == record.label);

    /// <summary>
    /// The material among the candidates giving the highest value of the stat, if higher than the
    /// current value; else null.
    /// </summary>
    public static ThingDef QueryMaximize(ThingDef product, List<ThingDef> candidates, StatCategoryEnum category, string label, float currentValue)
    {
        // The search starts at the current value with no result, so a candidate counts only if it
        // is strictly better. Ties keep the earlier candidate. With current 10 and candidates
        // giving 8, 12 and 12, the first 12 wins.
        ThingDef best = null;
        float bestValue = currentValue;
        foreach (var candidate in candidates)
        {
            // Each candidate is built with no ammo and matched on category and label only, not on
            // row type.
            var record = CacheFor(product, candidate, null).AllStats.FirstOrDefault(x => x.category == category && x.label == label);
            // Candidates with no such row, or a NaN value, are skipped.
            if (record != null && !float.IsNaN(record.valueRaw) && record.valueRaw > bestValue)
            {
                best = candidate;
                bestValue = record.valueRaw;
            }
        }
        return best;
    }

    public class StatRecord
    {
        public StatCategoryEnum category;
        public string label;
        /// <summary>
        /// NaN marks a row that has no number to compare.
        /// </summary>
        public float valueRaw = float.NaN;
        /// <summary>
        /// 1 when better than the compared record, -1 when worse, 0 when not compared or equal.
        /// </summary>
        public int compareResult;

        /// <summary>
        /// The base row draws nothing and does not move Y.
        /// </summary>
        public virtual void Draw(RecipeSelection selection, Rect initialRect, ref float Y) { }

        public void Compare(StatRecord other)
        {
            // If either side is NaN, both results keep whatever value they had before.
            if (float.IsNaN(valueRaw) || float.IsNaN(other.valueRaw))
                return;
            // Sets both sides at once: 5 against 3 gives this row 1 and the other -1.
            compareResult = Math.Sign(valueRaw - other.valueRaw);
            other.compareResult = -compareResult;
        }
    }

    /// <summary>
    /// The body areas apparel can cover, with their translated labels and icons.
    /// </summary>
    public static class ApparelCoverCategory
    {
        /// <summary>
        /// Keyed by body area name; holds the translated label and icon.
        /// </summary>
        public static readonly Dictionary<string, (string, Texture2D)> Translations = new Dictionary<string, (string, Texture2D)>();

        /// <summary>
        /// Each call overwrites the same four keys, so calling it again is harmless.
        /// </summary>
        public static void CacheTranslations()
        {
            Translations["Head"] = ("CoverHead".Translate(), Assets.CoverHead);
            Translations["Body"] = ("CoverBody".Translate(), Assets.CoverBody);
            Translations["Arms"] = ("CoverArms".Translate(), Assets.CoverArms);
            Translations["Legs"] = ("CoverLegs".Translate(), Assets.CoverLegs);
        }
    }
}

/// <summary>
/// A stat drawn as a bar over its category's range.
/// </summary>
public class StatRecordBar : StatCache.StatRecord
{
    public string valueText;
    public (Color, Texture2D) colorAndIcon;
    public FloatRange range;
    public string tooltip;

    /// <summary>
    /// valueRaw is set from value here, so a bar always has a number for Compare and for the fill.
    /// </summary>
    public StatRecordBar(StatRequestWorker.StatCategoryEnum category, string label, float value, string valueText, (Color, Texture2D) colorAndIcon, FloatRange range, string tooltip)
    {
        this.category = category;
        this.label = label;
        valueRaw = value;
        this.valueText = valueText;
        this.colorAndIcon = colorAndIcon;
        this.range = range;
        this.tooltip = tooltip;
    }

    public override void Draw(RecipeSelection selection, Rect initialRect, ref float Y)
    {
        // One row is BarHeight tall, and the icon is a square as high as the row.
        var rect = new Rect(initialRect.x, initialRect.y + Y, initialRect.width, Assets.BarHeight);
        var iconRect = new Rect(rect.x, rect.y, rect.height, rect.height);
        // Only the icon is tinted. GUI.color goes back to white before the label is drawn.
        GUI.color = Settings.ColorlessMode ? Color.white : colorAndIcon.Item1;
        GUI.DrawTexture(iconRect, colorAndIcon.Item2);
        GUI.color = Color.white;
        // The label width comes from the selection, so bars in one column line up.
        var labelRect = new Rect(iconRect.xMax + 4f, rect.y, selection.StatLabelSize, rect.height);
        Widgets.Label(labelRect, label);

        // The bar runs from 4 px after the label to just before the value column, and is inset 4
        // px at the top and bottom.
        var barRect = new Rect(labelRect.xMax + 4f, rect.y + 4f, rect.xMax - labelRect.xMax - 8f - selection.StatBarValueWidth, rect.height - 8f);
        // This is the value's linear position in the range, clamped to 0..1. With a range of 0..10
        // and a value of 2.5 the fraction is 0.25. An empty or inverted range shows a full bar.
        float fraction = range.max > range.min ? Mathf.Clamp01((valueRaw - range.min) / (range.max - range.min)) : 1f;
        // The linear fraction is then reshaped by Utils.ToNonLinear, using the ends of the range.
        fraction = Utils.ToNonLinear(fraction, range.min, range.max);
        Widgets.DrawBoxSolid(barRect, Assets.ColorBG);
        var fillColor = Settings.ColorlessMode ? Assets.ColorlessBarColor : colorAndIcon.Item1;
        // A comparison result overrides the category colour, even in colorless mode.
        if (Settings.CompareBarsWithColors && compareResult != 0)
            fillColor = compareResult > 0 ? Assets.ColorGood : Assets.ColorBad;
        Widgets.DrawBoxSolid(new Rect(barRect.x, barRect.y, barRect.width * fraction, barRect.height), fillColor);
        // Three tick lines split the bar into quarters.
        if (Settings.ShowBarTicks)
            for (int i = 1; i < 4; i++)
                Widgets.DrawLineVertical(barRect.x + barRect.width * i / 4f, barRect.y, barRect.height);

        // When valueText is null, the raw value is formatted at draw time.
        Widgets.Label(new Rect(barRect.xMax + 4f, rect.y, selection.StatBarValueWidth, rect.height), valueText ?? Assets.PrettyFormatValueAllowSmall(valueRaw));
        if (!tooltip.NullOrEmpty())
            TooltipHandler.TipRegion(rect, tooltip);
        // Moves the shared Y down by the row height plus a 2 px gap, so the next row draws below
        // this one.
        Y += Assets.BarHeight + 2f;
    }
}

/// <summary>
/// A stat drawn as a label and a text.
/// </summary>
public class StatRecordText : StatCache.StatRecord
{
    public string text;
    public (Color, Texture2D) colorAndIcon;
    public string tooltip;

    public StatRecordText(StatRequestWorker.StatCategoryEnum category, string label, float value, string text, (Color, Texture2D) colorAndIcon, string tooltip)
    {
        this.category = category;
        this.label = label;
        valueRaw = value;
        this.text = text;
        this.colorAndIcon = colorAndIcon;
        this.tooltip = tooltip;
    }

    public override void Draw(RecipeSelection selection, Rect initialRect, ref float Y)
    {
        var rect = new Rect(initialRect.x, initialRect.y + Y, initialRect.width, Assets.BarHeight);
        // As with bars, only the icon takes the category colour.
        GUI.color = Settings.ColorlessMode ? Color.white : colorAndIcon.Item1;
        GUI.DrawTexture(new Rect(rect.x, rect.y, rect.height, rect.height), colorAndIcon.Item2);
        // In a text row the comparison colours the label and the text, since there is no bar to
        // colour.
        GUI.color = Settings.CompareBarsWithColors && compareResult != 0 ? (compareResult > 0 ? Assets.ColorGood : Assets.ColorBad) : Color.white;
        Widgets.Label(new Rect(rect.x + rect.height + 4f, rect.y, selection.StatLabelSize, rect.height), label);
        // The text column starts after the icon, the label width and 8 px of gaps, and takes the
        // rest of the width.
        Widgets.Label(new Rect(rect.x + rect.height + 8f + selection.StatLabelSize, rect.y, rect.width - selection.StatLabelSize - rect.height - 8f, rect.height), text);
        GUI.color = Color.white;
        if (!tooltip.NullOrEmpty())
            TooltipHandler.TipRegion(rect, tooltip);
        Y += Assets.BarHeight + 2f;
    }
}

/// <summary>
/// Figures of craftable mechanoids, which fight with their own verbs and tools.
/// </summary>
public static class StatMechanoidWorker
{
    /// <summary>
    /// The fields of a mechanoid's combat figures.
    /// </summary>
    public class MechStats
    {
        public bool IsRanged;
        /// <summary>
        /// GetMechStats never sets this field, so it stays null there.
        /// </summary>
        public ThingDef Weapon;
    }

    public static MechStats GetMechStats(ThingDef mech)
    {
        // A mech counts as ranged as soon as any one of its verbs is not a melee attack.
        return new MechStats { IsRanged = mech.Verbs.Any(v => !v.IsMeleeAttack) };
    }

    /// <summary>
    /// Average melee damage per second of the mech's tools; null without tools.
    /// </summary>
    public static float? GetMechDPS(ThingDef mech)
    {
        // A mech with no tools gets null, so AddBar shows no DPS bar.
        if (mech.tools.NullOrEmpty())
            return null;
        // Each tool's power is divided by its cooldown, and a tool with no cooldown counts as 0
        // but still lowers the average. Tools of 10/2 and 9/3 give (5 + 3) / 2 = 4.
        return mech.tools.Average(t => t.cooldownTime > 0f ? t.power / t.cooldownTime : 0f);
    }
}
