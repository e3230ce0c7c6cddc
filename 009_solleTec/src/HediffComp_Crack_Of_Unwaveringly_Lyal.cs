/*
 * Raises or lowers a breaking severity for the pawn on a periodic tick, and applies a set of
 * lasting changes once that severity reaches 1. On each check the comp makes sure the pawn has an
 * entry in LoserCatalog.loserDictionary, keyed by thingIDNumber. It loads the hediff severity from
 * that entry, adjusts it by mood, and writes the result back, so the catalog entry holds the
 * persistent value. Gains are scaled by mentalTtoughness, which is computed from traits, a
 * FeelingBroken hediff and four pawn stats. TickHelper spreads the checks across pawns by hash
 * offset.
 */
using System;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace solleTec
{
    [StaticConstructorOnStartup]
    public class KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal : HediffComp
    {
        /// <summary>
        /// Cached result of the last mentalTtoughness calculation. It stays at -1 until a
        /// calculation runs, is returned unchanged whenever Pawn is null, and is not written by
        /// CompExposeData.
        /// </summary>
        private float mentalTtoughnessValue = -1f;

        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);

            // Runs only on this pawn's offset tick of a 2500-tick cycle, and only while the pawn
            // is awake and not in a mental state, so severity never moves during sleep or a break.
            if (TickHelper.AdvancedIsHashIntervalTick(base.Pawn, 2500) && base.Pawn?.health?.capacities != null && RestUtility.Awake(base.Pawn) && base.Pawn?.mindState?.mentalStateHandler != null && !base.Pawn.InMentalState && parent != null)
            {
                // The next ContainsKey check is repeated rather than assumed, so nothing below
                // runs if Register did not add an entry.
                if (!LoserCatalog.loserDictionary.ContainsKey(base.Pawn.thingIDNumber))
                {
                    Tool.Register(base.Pawn);
                }

                if (LoserCatalog.loserDictionary.ContainsKey(base.Pawn.thingIDNumber))
                {
                    // The catalog value overrides the hediff's own severity, so any change made to
                    // Severity elsewhere between checks is discarded here.
                    this.parent.Severity = LoserCatalog.loserDictionary[base.Pawn.thingIDNumber].severity;

                    if (base.Pawn.needs?.mood?.CurInstantLevel <= 0f)
                    {
                        // Gain per check is 0.000417 times toughness. For example, toughness 2
                        // gives 0.000834, so about 1200 low-mood checks take severity from 0 to 1,
                        // while toughness 0.33 needs about 7270.
                        severityAdjustment += 0.000417f * mentalTtoughness;
                        LoserCatalog.loserDictionary[base.Pawn.thingIDNumber].severity = this.parent.Severity + severityAdjustment;
                    }
                    else if (base.Pawn.needs?.mood?.CurInstantLevel >= 1f && this.parent.Severity > 0.01f)
                    {
                        // Recovery is not scaled by toughness and happens only at a full mood of 1
                        // while severity is above 0.01. A mood strictly between 0 and 1 leaves
                        // severity unchanged, and so does a missing mood need, because the null
                        // comparisons are false in both tests.
                        severityAdjustment -= 0.000417f;
                        LoserCatalog.loserDictionary[base.Pawn.thingIDNumber].severity = this.parent.Severity + severityAdjustment;
                    }

                    // Compares the severity loaded at the start of this check, not the adjusted
                    // value, so a gain that crosses 1 takes effect on the following check.
                    if (this.parent.Severity >= 1f)
                    {
                        LoserCatalog.loserDictionary[base.Pawn.thingIDNumber].defeat = true;

                        if (base.Pawn.guest != null)
                        {
                            // Zeroing resistance, and will under Ideology, makes these permanent
                            // once defeat is set, independent of the hediff that is removed below.
                            base.Pawn.guest.resistance = 0f;
                        }

                        if (ModsConfig.IdeologyActive && base.Pawn.guest != null)
                        {
                            base.Pawn.guest.will = 0f;
                        }

                        if (ModsConfig.IdeologyActive && base.Pawn.ideo != null)
                        {
                            // Takes 90% of the current certainty away, for example 0.8 drops to
                            // 0.08.
                            base.Pawn.ideo.Debug_ReduceCertainty(base.Pawn.ideo.Certainty * 0.9f);
                        }

                        if (base.Pawn?.skills?.skills != null)
                        {
                            var socialSkill = base.Pawn.skills.skills.Where(x => x != null && x.def != null && x.def.defName == "Social").FirstOrDefault();
                            if (socialSkill != null)
                            {
                                socialSkill.passion = Passion.None;
                                // Integer halving rounds down, so level 15 becomes 7 and level 1
                                // becomes 0.
                                socialSkill.Level = socialSkill.Level / 2;
                            }
                        }

                        Tool.EngraveSymptoms(base.Pawn);

                        //removing
                        this.parent.Severity = 0f;
                        // Severity is zeroed in both places before removal, so a later copy of
                        // this hediff does not reload 1 and trigger again immediately; the defeat
                        // flag keeps the outcome instead.
                        LoserCatalog.loserDictionary[base.Pawn.thingIDNumber].severity = 0f;
                        base.Pawn.health.RemoveHediff(this.parent);

                        //letter
                        string receiverLabel = base.Pawn?.Name == null ? "null Name" : base.Pawn.Name.ToStringShort;
                        // Falls back to the literal "null Name" so the letter label can still be
                        // built for an unnamed pawn.
                        TaggedString letterArg1 = "KUKKOLO_Letter_Label".Translate() + ": " + receiverLabel;
                        TaggedString letterArg2 = "KUKKOLO_Letter_Text".Translate(Tool.GetpPersonalPronoun(base.Pawn), Tool.GetpPersonalPronoun(base.Pawn, 1), Tool.GetpPersonalPronoun(base.Pawn, 2));
                        Find.LetterStack.ReceiveLetter(letterArg1, letterArg2, LetterDefOf.PositiveEvent, base.Pawn);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputed from the pawn on every get as the product of five clamped factors, with the
        /// whole result clamped to 0.33..4; at default stats and with no relevant trait or hediff
        /// it comes to 1.
        /// </summary>
        public float mentalTtoughness
        {
            get
            {
                if (base.Pawn != null)
                {
                    float natualmentValueNature = 1f;
                    if (base.Pawn?.story?.traits != null && base.Pawn.story.traits.TraitsSorted != null && base.Pawn.story.traits.HasTrait(TraitDefOf.NaturalMood))
                    {
                        var nas = base.Pawn.story.traits.TraitsSorted.Where(x => x != null && x.def != null && x.def.defName == "NaturalMood");
                        int natualmention_tratidegreeSum = 0;
                        foreach (var na in nas)
                        {
                            natualmention_tratidegreeSum += na.Degree * 6;
                        }
                        // Each NaturalMood degree adds 6 to the sum. For example, degree 2 gives
                        // 50/62, about 0.81, and degree -2 gives 50/38, about 1.32.
                        natualmentValueNature = 50f / (50 + natualmention_tratidegreeSum);
                    }

                    float feelingBrokenResistance = 1f;
                    if (base.Pawn?.health?.hediffSet != null && base.Pawn.health.hediffSet.hediffs != null)
                    {
                        var FeelingBroken = base.Pawn.health.hediffSet.hediffs.Where(x => x != null && x.def != null && x.def.defName == "FeelingBroken" && x.def.stages != null).FirstOrDefault();
                        if (FeelingBroken != null && FeelingBroken.CurStage != null && FeelingBroken.CurStage.capMods != null)
                        {
                            var capmod = FeelingBroken.CurStage.capMods.Where(x => x.capacity != null && x.capacity.defName == "Consciousness").FirstOrDefault();
                            if (capmod != null)
                            {
                                // A Consciousness postFactor of 0.5 gives 2. The clamp below keeps
                                // this factor between 1 and 3.
                                feelingBrokenResistance = 1f / capmod.postFactor;
                            }
                        }
                    }

                    // The mental break threshold is squared against 0.35, so 0.35 gives 1 and 0.5
                    // gives 2.04, which clamps to 2. A pain shock threshold of 0.8 gives 1, lower
                    // thresholds give more, and a threshold of 0 divides to infinity and clamps to
                    // 2. The incoming damage factor is used as is.
                    mentalTtoughnessValue = Mathf.Clamp(Mathf.Clamp(natualmentValueNature, 0.4f, 2f) * Mathf.Clamp(feelingBrokenResistance, 1f, 3f) * Mathf.Clamp(Mathf.Pow((StatExtension.GetStatValue(base.Pawn, StatDefOf.MentalBreakThreshold)) / 0.35f, 2), 0.4f, 2f) * Mathf.Clamp(0.8f / StatExtension.GetStatValue(base.Pawn, StatDefOf.PainShockThreshold), 0.4f, 2f) * Mathf.Clamp(StatExtension.GetStatValue(base.Pawn, StatDefOf.IncomingDamageFactor) / 1f, 0.4f, 2f), 0.33f, 4f);
                }

                return mentalTtoughnessValue;
            }
            // Repeats the getter's calculation with wider lower clamps, 0.2 per factor and 0.1
            // overall. The assigned value is stored only when Pawn is null.
            set
            {
                if (base.Pawn != null)
                {
                    float natualmentValueNature = 1f;
                    if (base.Pawn?.story?.traits != null && base.Pawn.story.traits.TraitsSorted != null && base.Pawn.story.traits.HasTrait(TraitDefOf.NaturalMood))
                    {
                        var nas = base.Pawn.story.traits.TraitsSorted.Where(x => x != null && x.def != null && x.def.defName == "NaturalMood");
                        int natualmention_tratidegreeSum = 0;
                        foreach (var na in nas)
                        {
                            natualmention_tratidegreeSum += na.Degree * 6;
                        }
                        natualmentValueNature = 50f / (50 + natualmention_tratidegreeSum);
                    }

                    float feelingBrokenResistance = 1f;
                    if (base.Pawn?.health?.hediffSet != null && base.Pawn.health.hediffSet.hediffs != null)
                    {
                        var FeelingBroken = base.Pawn.health.hediffSet.hediffs.Where(x => x != null && x.def != null && x.def.defName == "FeelingBroken" && x.def.stages != null).FirstOrDefault();
                        if (FeelingBroken != null && FeelingBroken.CurStage != null && FeelingBroken.CurStage.capMods != null)
                        {
                            var capmod = FeelingBroken.CurStage.capMods.Where(x => x.capacity != null && x.capacity.defName == "Consciousness").FirstOrDefault();
                            if (capmod != null)
                            {
                                feelingBrokenResistance = 1f / capmod.postFactor;
                            }
                        }
                    }

                    mentalTtoughnessValue = Mathf.Clamp(Mathf.Clamp(natualmentValueNature, 0.2f, 2f) * Mathf.Clamp(feelingBrokenResistance, 1f, 3f) * Mathf.Clamp(Mathf.Pow((StatExtension.GetStatValue(base.Pawn, StatDefOf.MentalBreakThreshold)) / 0.35f, 2), 0.2f, 2f) * Mathf.Clamp(0.8f / StatExtension.GetStatValue(base.Pawn, StatDefOf.PainShockThreshold), 0.2f, 2f) * Mathf.Clamp(StatExtension.GetStatValue(base.Pawn, StatDefOf.IncomingDamageFactor) / 1f, 0.2f, 2f), 0.1f, 4f);
                }
                else
                {
                    mentalTtoughnessValue = value;
                }
            }
        }

        /// <summary>
        /// Only base data is saved. The cached toughness is rebuilt on the next get while a pawn is
        /// present.
        /// </summary>
        public override void CompExposeData()
        {
            base.CompExposeData();
        }
    }

    public static class TickHelper
    {
        /// <summary>
        /// An interval of 0 or less fires on every call, and a negative delay counts as 0. With
        /// delay d below the interval, it fires when abs(hash ticks) % interval equals d. A delay
        /// of one interval or more lengthens the cycle: interval 2500 with delay 3000 uses modulus
        /// 5000 and target 500, so it fires once per 5000 ticks.
        /// </summary>
        public static bool AdvancedIsHashIntervalTick(Thing thing, int interval, int delay = 0)
        {
            if (interval <= 0) return true;
            if (delay < 0) delay = 0;
            return Math.Abs(
                Gen.HashOffsetTicks(thing)
                ) % (interval * (1 + delay / interval)) == delay % interval;
        }
    }
}
