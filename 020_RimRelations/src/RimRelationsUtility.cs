/*
 * Maintains pairwise bond profiles between player colonists and turns them into gameplay effects.
 * UpdateProfile eases each profile stat toward a target built from vanilla opinion, skills, traits
 * and RimPsycheCompatUtility baseline bonuses. The Record* methods apply immediate,
 * cooldown-throttled stat changes for helpful, harmful, romantic, execution and conversation
 * events, and pass them on to witnesses who are close or nearby. IsSupportiveBond, SocialGroups
 * and the mentor, work and combat bonus methods derive groupings and multipliers from those same
 * stats, and the two support bonuses are cached per pawn for 250 ticks. Profiles come from the
 * game's RimRelationsComponent, so methods that need them return early when Component is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace RimRelations;

public static class RimRelationsUtility
{
    /// <summary>
    /// Upper limits for the positive stats. Event handlers that raise Trust, Respect, Admiration or
    /// Protection clamp to these, and UpdateProfile reapplies them on every pass, while decreases
    /// and the negative stats use the wider -100..100 or 0..100 ranges.
    /// </summary>
    private const float MaxNormalTrust = 60f;
    private const float MaxNormalRespect = 55f;
    private const float MaxNormalAdmiration = 50f;
    private const float MaxNormalProtection = 60f;
    /// <summary>
    /// How many game ticks a computed support or combat bonus is reused for the same pawn before it
    /// is recalculated.
    /// </summary>
    private const int SupportBonusCacheTicks = 250;

    /// <summary>
    /// Set true only while this class reads OpinionOf and reset in a finally block, so any code
    /// that checks it during those reads sees true.
    /// </summary>
    public static bool SuppressVanillaOpinionBlend;
    /// <summary>
    /// Per-pawn caches keyed by thingIDNumber, one for SupportWorkBonusFor and one for
    /// CombatSupportBonusFor. Each entry stores the tick it was computed on and the clamped bonus.
    /// </summary>
    private static Dictionary<int, SupportBonusCacheEntry> supportBonusCache = new Dictionary<int, SupportBonusCacheEntry>();
    private static Dictionary<int, SupportBonusCacheEntry> combatSupportBonusCache = new Dictionary<int, SupportBonusCacheEntry>();

    /// <summary>
    /// Null when no game is loaded or the component is absent, which is why callers null-check it
    /// before touching profiles.
    /// </summary>
    public static RimRelationsComponent Component => Current.Game?.GetComponent<RimRelationsComponent>();

    /// <summary>
    /// Extension wrapper that forwards to Verse's Named so a value can be bound to a translation
    /// argument label.
    /// </summary>
    public static NamedArgument NamedAs(this object value, string label) => value.Named(label);

    /// <summary>
    /// Moves every stat a small step toward a freshly computed target rather than jumping, so stats
    /// drift over repeated calls. Order matters: Trust and Rivalry are stepped before
    /// HiddenResentment and SecretAdmiration because those two scores read the just-updated profile
    /// values. After stepping, the positive caps are applied, threshold memories are added and the
    /// update tick is stamped.
    /// </summary>
    public static void UpdateProfile(BondProfile profile, Pawn first, Pawn second)
    {
        if (profile == null || first == null || second == null)
        {
            return;
        }

        // Both opinions are read under the suppression flag, and the finally clears the flag even
        // if OpinionOf throws.
        SuppressVanillaOpinionBlend = true;
        int opinionOfFirst;
        int opinionOfSecond;
        try
        {
            opinionOfFirst = first.relations.OpinionOf(second);
            opinionOfSecond = second.relations.OpinionOf(first);
        }
        finally
        {
            SuppressVanillaOpinionBlend = false;
        }

        // Example: opinions of 30 and -10 average to 10. That value becomes PersonalOpinion
        // directly and feeds the trust, rivalry, resentment and admiration targets.
        float averageOpinion = (opinionOfFirst + opinionOfSecond) / 2f;

        profile.PersonalOpinion = averageOpinion;
        // Respect targets skill overlap plus the compat baseline and moves at most 0.08 per call,
        // so going from 0 to a target of 20 takes 250 calls.
        profile.ProfessionalRespect = MoveToward(
            profile.ProfessionalRespect,
            SharedWorkRespect(first, second) + RimPsycheCompatUtility.RespectBaselineBonus(first, second),
            0.08f);
        profile.Trust = MoveToward(profile.Trust, TrustScore(first, second, averageOpinion), 0.06f);
        profile.Rivalry = MoveToward(profile.Rivalry, RivalryScore(first, second, averageOpinion), 0.08f);
        profile.HiddenResentment = MoveToward(profile.HiddenResentment, HiddenResentmentScore(first, second, profile, averageOpinion), 0.06f);
        profile.SecretAdmiration = MoveToward(profile.SecretAdmiration, SecretAdmirationScore(first, second, profile, averageOpinion), 0.04f);
        // With protection disabled the stat is not zeroed at once; it decays toward 0 by the same
        // 0.08 step.
        profile.Protection = RimRelationsSettingsUtility.Settings.EnableProtection
            ? MoveToward(profile.Protection, ProtectionScore(first, second, profile), 0.08f)
            : MoveToward(profile.Protection, 0f, 0.08f);
        // Needed because some targets, such as respect plus its compat bonus, are not clamped to
        // the caps, and MoveToward limits only the step, not the ceiling.
        ClampNormalPositiveStats(profile);

        UpdateSocialMemories(profile);
        profile.LastUpdatedTick = Find.TickManager.TicksGame;
    }

    /// <summary>
    /// Picks the highest-priority BondPatternDef whose Matches accepts the profile, or null when
    /// none match. Defs with equal priority keep database order because LINQ ordering is stable.
    /// </summary>
    public static BondPatternDef BestPatternFor(BondProfile profile)
    {
        return DefDatabase<BondPatternDef>.AllDefsListForReading
            .OrderByDescending(def => def.priority)
            .FirstOrDefault(def => def.Matches(profile));
    }

    /// <summary>
    /// Assumes pawn is one of the two ids in the key: when it is not FirstPawnId, the first id is
    /// returned. Only spawned player-relation pawns are searched, so an unspawned or dead partner
    /// yields null.
    /// </summary>
    public static Pawn OtherPawn(BondProfile profile, Pawn pawn)
    {
        int otherId = profile.Key.FirstPawnId == pawn.thingIDNumber ? profile.Key.SecondPawnId : profile.Key.FirstPawnId;
        return AllSpawnedColonists().FirstOrDefault(candidate => candidate.thingIDNumber == otherId);
    }

    /// <summary>
    /// A weighted balance of positives minus negatives must reach 12, and the extra checks reject
    /// the pair despite a high total if Trust is under 6, Rivalry above 20 or Resentment above 18.
    /// Example: Trust 10, Respect 20, Admiration 10, Protection 0, Rivalry 5 and Resentment 5 give
    /// 10 + 7 + 2 + 0 - 5 - 2 = 12, which passes.
    /// </summary>
    public static bool IsSupportiveBond(BondProfile profile)
    {
        if (profile == null)
        {
            return false;
        }

        return profile.Trust + (profile.ProfessionalRespect * 0.35f) + (profile.SecretAdmiration * 0.2f) + (profile.Protection * 0.15f) - profile.Rivalry - (profile.HiddenResentment * 0.4f) >= 12f
            && profile.Trust >= 6f
            && profile.Rivalry <= 20f
            && profile.HiddenResentment <= 18f;
    }

    /// <summary>
    /// Splits spawned colonists into connected components whose edges are supportive bonds, using a
    /// breadth-first search. Pawns are sorted by short label first, so groups are started in a
    /// repeatable order. Every colonist lands in exactly one group, singletons included, and the
    /// result is sorted largest first. A missing component gives an empty list.
    /// </summary>
    public static List<List<Pawn>> SocialGroups()
    {
        var pawns = AllSpawnedColonists()
            .OrderBy(pawn => pawn.LabelShortCap)
            .ToList();
        var groups = new List<List<Pawn>>();
        var byId = new Dictionary<int, Pawn>();
        var assigned = new HashSet<int>();

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return groups;
        }

        foreach (Pawn pawn in pawns)
        {
            // byId limits the search to spawned colonists, so bonds whose other pawn is not in it
            // are skipped.
            byId[pawn.thingIDNumber] = pawn;
        }

        foreach (Pawn pawn in pawns)
        {
            if (assigned.Contains(pawn.thingIDNumber))
            {
                continue;
            }

            var group = new List<Pawn>();
            var queue = new Queue<Pawn>();
            queue.Enqueue(pawn);
            // The start is marked assigned before the loop, and assigned.Add serves as the test
            // below. Together these enqueue each pawn at most once, even when it is reachable
            // through several bonds.
            assigned.Add(pawn.thingIDNumber);

            while (queue.Count > 0)
            {
                Pawn current = queue.Dequeue();
                group.Add(current);
                foreach (BondProfile profile in component.ProfilesFor(current))
                {
                    if (profile.Key == null || !IsSupportiveBond(profile))
                    {
                        continue;
                    }

                    // Takes whichever id in the key is not the current pawn.
                    int otherId = profile.Key.FirstPawnId == current.thingIDNumber ? profile.Key.SecondPawnId : profile.Key.FirstPawnId;
                    byId.TryGetValue(otherId, out Pawn other);
                    if (other != null && assigned.Add(other.thingIDNumber))
                    {
                        queue.Enqueue(other);
                    }
                }
            }

            groups.Add(group);
        }

        // The ordering is stable, so groups of equal size stay in the label order of their first
        // member.
        return groups.OrderByDescending(group => group.Count).ToList();
    }

    /// <summary>
    /// Returns the group containing pawn only if it has at least minGroupSize members, otherwise
    /// null. SocialGroups is rebuilt on every call, so each call walks all colonists and their
    /// profiles.
    /// </summary>
    public static List<Pawn> SocialCircleFor(Pawn pawn, int minGroupSize = 3)
    {
        if (pawn == null)
        {
            return null;
        }

        return SocialGroups()
            .FirstOrDefault(group => group.Count >= minGroupSize && group.Any(member => member == pawn));
    }

    /// <summary>
    /// A pawn is never in the same circle as itself. Both pawns must share a group of at least
    /// minGroupSize.
    /// </summary>
    public static bool InSameSocialCircle(Pawn first, Pawn second, int minGroupSize = 3)
    {
        if (first == null || second == null || first == second)
        {
            return false;
        }

        List<Pawn> circle = SocialCircleFor(first, minGroupSize);
        return circle != null && circle.Any(member => member == second);
    }

    /// <summary>
    /// Matches on the runtime type name of the lord job, so a subclass counts only if its own name
    /// contains one of these fragments.
    /// </summary>
    public static bool IsVoluntaryGatheringPawn(Pawn pawn)
    {
        var lord = pawn == null ? null : pawn.GetLord();
        if (lord == null || lord.LordJob == null)
        {
            return false;
        }

        string jobName = lord.LordJob.GetType().Name;
        return jobName.Contains("Joinable_Party")
            || jobName.Contains("Joinable_Gathering")
            || jobName.Contains("PartyDanceDrums");
    }

    /// <summary>
    /// Only pawns already at a voluntary gathering are steered. The target is a reachable cell
    /// within 4 of the nearest able circle member at the same gathering that is still inside the
    /// gathering area.
    /// </summary>
    public static bool TryFindSocialCircleGatheringCell(Pawn pawn, out IntVec3 cell)
    {
        cell = IntVec3.Invalid;
        if (pawn == null || pawn.Map == null || !IsVoluntaryGatheringPawn(pawn))
        {
            return false;
        }

        List<Pawn> circle = SocialCircleFor(pawn);
        if (circle == null)
        {
            return false;
        }

        // The anchor must share this exact lord, so circle members at another gathering, or at
        // none, are ignored. The nearest one by straight-line distance wins.
        Lord lord = pawn.GetLord();
        Pawn anchor = circle
            .Where(member => member != pawn && member.Map == pawn.Map && member.Spawned && !member.DeadOrDowned && member.GetLord() == lord)
            .OrderBy(member => member.Position.DistanceTo(pawn.Position))
            .FirstOrDefault();
        if (anchor == null)
        {
            return false;
        }

        // Gathering jobs supply their own spot as the centre for the area test. Other qualifying
        // jobs use the anchor's position as the centre instead.
        IntVec3 spot = lord.LordJob is LordJob_Joinable_Gathering gathering ? gathering.Spot : anchor.Position;
        // Searches walkable cells within radius 4 of the anchor. A cell qualifies only if it is
        // standable, reservable and reachable without danger, and inside the gathering area around
        // spot; the method returns false if none qualifies.
        return CellFinder.TryRandomClosewalkCellNear(
            anchor.Position,
            pawn.Map,
            4,
            out cell,
            candidate => candidate.Standable(pawn.Map)
                && pawn.CanReserveAndReach(candidate, PathEndMode.OnCell, Danger.None)
                && GatheringsUtility.InGatheringArea(candidate, spot, pawn.Map));
    }

    /// <summary>
    /// Evaluated lazily across every map, so each caller's iteration re-filters all spawned pawns.
    /// </summary>
    public static IEnumerable<Pawn> AllSpawnedColonists()
    {
        return Find.Maps.SelectMany(map => map.mapPawns.AllPawnsSpawned).Where(IsPlayerRelationPawn);
    }

    /// <summary>
    /// Counts player-faction pawns that are player-controlled colonists, prisoners of the colony or
    /// slaves of the colony. Dead or destroyed pawns are excluded, and so is every pawn when the
    /// player faction is unavailable.
    /// </summary>
    public static bool IsPlayerRelationPawn(Pawn pawn)
    {
        Faction player = Faction.OfPlayerSilentFail;
        return pawn != null
            && !pawn.Destroyed
            && !pawn.Dead
            && player != null
            && pawn.Faction == player
            && (pawn.IsColonistPlayerControlled || pawn.IsPrisonerOfColony || pawn.IsSlaveOfColony);
    }

    /// <summary>
    /// Looks the trait up by defName, so an unknown name returns false, as does a pawn without a
    /// story or traits.
    /// </summary>
    public static bool HasTrait(Pawn pawn, string defName)
    {
        TraitDef trait = DefDatabase<TraitDef>.GetNamedSilentFail(defName);
        return trait != null && pawn != null && pawn.story != null && pawn.story.traits != null && pawn.story.traits.HasTrait(trait);
    }

    /// <summary>
    /// Returns the best single teacher's bonus rather than a sum, clamped to 0..0.25. A teacher
    /// counts when within 9 cells and at least 4 levels above the learner, with a bond of Trust ≥
    /// 10 and Rivalry ≤ 18 or a friendly rivalry.
    /// </summary>
    public static float MentorBonusFor(Pawn learner, SkillDef skill)
    {
        if (learner == null || skill == null || learner.Map == null || learner.skills == null)
        {
            return 0f;
        }
        if (!RimRelationsSettingsUtility.Settings.EnableMentorBonus)
        {
            return 0f;
        }

        int learnerLevel = learner.skills.GetSkill(skill).Level;
        float bonus = 0f;
        foreach (Pawn teacher in learner.Map.mapPawns.FreeColonistsSpawned)
        {
            if (teacher == learner || teacher.skills == null || teacher.Position.DistanceTo(learner.Position) > 9f)
            {
                continue;
            }
            int teacherLevel = teacher.skills.GetSkill(skill).Level;
            if (teacherLevel - learnerLevel < 4)
            {
                continue;
            }

            BondProfile profile = Component?.TryGet(learner, teacher);
            // IsFriendlyRival(null) is false, so a missing profile always skips the teacher and
            // profile is non-null below.
            if ((profile == null || profile.Trust < 10f || profile.Rivalry > 18f) && !IsFriendlyRival(profile))
            {
                continue;
            }

            // Example: a gap of 8 gives 0.05 + min(0.15, 0.12) = 0.17, and ProfessionalRespect 30
            // adds min(0.08, 0.06) = 0.06, for 0.23. A gap of 10 or more reaches the 0.15 cap.
            float skillGapBonus = teacherLevel - learnerLevel >= 4
                ? 0.05f + Mathf.Min(0.15f, (teacherLevel - learnerLevel) * 0.015f)
                : 0.08f;
            if (teacherLevel - learnerLevel >= 4)
            {
                skillGapBonus += Mathf.Min(0.08f, profile.ProfessionalRespect / 500f);
            }
            bonus = Mathf.Max(bonus, skillGapBonus);
        }

        // The gap cap of 0.2 plus the 0.08 respect cap can reach 0.28, which this clamp cuts to
        // 0.25.
        return Mathf.Clamp(bonus, 0f, 0.25f);
    }

    /// <summary>
    /// Sums flat bonuses from each active bond whose partner is on the same map within 10 cells,
    /// caps the total at 0.08 and caches it per pawn for 250 ticks. Early exits for a missing pawn,
    /// map, setting or component return 0 without touching the cache.
    /// </summary>
    public static float SupportWorkBonusFor(Pawn pawn)
    {
        if (pawn == null || pawn.Map == null || !pawn.IsColonistPlayerControlled)
        {
            return 0f;
        }
        if (!RimRelationsSettingsUtility.Settings.EnableSupportRewards)
        {
            return 0f;
        }

        int currentTick = Find.TickManager == null ? 0 : Find.TickManager.TicksGame;
        // A cached value is reused only while the current tick is at or after its stamp and less
        // than 250 ticks later. A current tick lower than the stamp forces a recompute.
        if (supportBonusCache.TryGetValue(pawn.thingIDNumber, out SupportBonusCacheEntry cached)
            && currentTick >= cached.Tick
            && currentTick - cached.Tick < SupportBonusCacheTicks)
        {
            return cached.Bonus;
        }

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return 0f;
        }

        float bonus = 0f;
        foreach (BondProfile profile in component.ActiveProfilesFor(pawn))
        {
            Pawn other = OtherPawn(profile, pawn);
            if (other == null || other.Map != pawn.Map || other.Position.DistanceTo(pawn.Position) > 10f)
            {
                continue;
            }

            // Example: one partner with Trust 20, Resentment 10 and Respect 20 adds 0.025 + 0.015
            // = 0.04, and two such partners reach the 0.08 cap.
            if (profile.Trust >= 18f && profile.HiddenResentment < 18f)
            {
                bonus += 0.025f;
            }
            if (profile.ProfessionalRespect >= 18f)
            {
                bonus += 0.015f;
            }
            if (IsFriendlyRival(profile))
            {
                bonus += 0.02f;
            }
            if (profile.Protection >= 18f && profile.Trust >= 8f)
            {
                bonus += 0.015f;
            }
        }

        bonus = Mathf.Clamp(bonus, 0f, 0.08f);
        supportBonusCache[pawn.thingIDNumber] = new SupportBonusCacheEntry
        {
            Tick = currentTick,
            Bonus = bonus
        };
        return bonus;
    }

    /// <summary>
    /// Uses the same caching and partner scan as SupportWorkBonusFor, but with its own cache, an
    /// 8-cell radius, different weights and a 0.06 cap. Example: Trust 18, Rivalry 10, Resentment 0
    /// and Protection 20 add 0.015 + 0.02 + 0.015 = 0.05.
    /// </summary>
    public static float CombatSupportBonusFor(Pawn pawn)
    {
        if (pawn == null || pawn.Map == null || !pawn.IsColonistPlayerControlled)
        {
            return 0f;
        }
        if (!RimRelationsSettingsUtility.Settings.EnableCombatSupportRewards)
        {
            return 0f;
        }

        int currentTick = Find.TickManager == null ? 0 : Find.TickManager.TicksGame;
        if (combatSupportBonusCache.TryGetValue(pawn.thingIDNumber, out SupportBonusCacheEntry cached)
            && currentTick >= cached.Tick
            && currentTick - cached.Tick < SupportBonusCacheTicks)
        {
            return cached.Bonus;
        }

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return 0f;
        }

        float bonus = 0f;
        foreach (BondProfile profile in component.ActiveProfilesFor(pawn))
        {
            Pawn other = OtherPawn(profile, pawn);
            if (other == null || other.Map != pawn.Map || other.Position.DistanceTo(pawn.Position) > 8f)
            {
                continue;
            }

            if (profile.Trust >= 18f && profile.HiddenResentment < 18f)
            {
                bonus += 0.015f;
            }
            if (profile.Protection >= 18f && profile.Trust >= 8f)
            {
                bonus += 0.02f;
            }
            if (IsFriendlyRival(profile))
            {
                bonus += 0.015f;
            }
        }

        bonus = Mathf.Clamp(bonus, 0f, 0.06f);
        combatSupportBonusCache[pawn.thingIDNumber] = new SupportBonusCacheEntry
        {
            Tick = currentTick,
            Bonus = bonus
        };
        return bonus;
    }

    /// <summary>
    /// Requires Trust of at least 8, Rivalry between 8 and 24 and Resentment under 18. A null
    /// profile never qualifies.
    /// </summary>
    public static bool IsFriendlyRival(BondProfile profile)
    {
        return profile != null && profile.Trust >= 8f && profile.Rivalry >= 8f && profile.Rivalry <= 24f && profile.HiddenResentment < 18f;
    }

    /// <summary>
    /// Scores on 0..100 how suited protector is to guard dependent. Example: a protector with Melee
    /// 10 and Shooting 8 (18) against a dependent with 5 and 3 (8) gives (18 - 8) × 4 = 40. A child
    /// dependent adds 25, for 65 before traits, compat and bond terms. A weaker protector starts
    /// negative and clamps to 0 unless other terms lift it.
    /// </summary>
    public static float ProtectionRoleScore(Pawn protector, Pawn dependent)
    {
        if (protector == null || dependent == null || protector == dependent)
        {
            return 0f;
        }
        if (!RimRelationsSettingsUtility.Settings.EnableProtection)
        {
            return 0f;
        }

        float score = (CombatScore(protector) - CombatScore(dependent)) * 4f;
        if (dependent.ageTracker != null
            && dependent.ageTracker.CurLifeStage != null
            && dependent.ageTracker.CurLifeStage.developmentalStage == DevelopmentalStage.Child)
        {
            score += 25f;
        }
        if (HasTrait(protector, "Kind"))
        {
            score += 5f;
        }
        if (HasTrait(protector, "Tough"))
        {
            score += 4f;
        }
        score += RimPsycheCompatUtility.ProtectionBaselineBonus(protector, dependent);

        // Only positive Trust and Admiration help, while Rivalry always subtracts. The profile is
        // looked up with protector first.
        BondProfile profile = Component?.TryGet(protector, dependent);
        if (profile != null)
        {
            score += Mathf.Max(0f, profile.Trust) * 0.5f;
            score += Mathf.Max(0f, profile.SecretAdmiration) * 0.15f;
            score -= profile.Rivalry * 0.35f;
        }

        return Mathf.Clamp(score, 0f, 100f);
    }

    /// <summary>
    /// Close relations scale the weight by 1.35. If the throttled memory is rejected, the event has
    /// no effect: stats, care memory and witness reactions are all skipped. Example: weight 10
    /// between pawns with a Spouse relation becomes 13.5, giving a 2.43 memory, Trust +2.16,
    /// Admiration and Respect +1.62, Resentment -2.43 and Protection +1.89.
    /// </summary>
    public static void RecordHelpfulEvent(Pawn helper, Pawn helped, string memoryLabel, float weight)
    {
        if (helper == null || helped == null || helper == helped)
        {
            return;
        }
        if (!IsPlayerRelationPawn(helper) || !IsPlayerRelationPawn(helped))
        {
            return;
        }

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return;
        }

        float careMultiplier = CareMultiplier(helper, helped);
        float adjustedWeight = weight * careMultiplier;
        BondProfile profile = component.GetOrCreate(helper, helped);
        if (!profile.AddMemoryThrottled(memoryLabel, adjustedWeight * 0.18f, 45000, helper, helped))
        {
            return;
        }

        profile.Trust = Mathf.Clamp(profile.Trust + adjustedWeight * 0.16f, -100f, MaxNormalTrust);
        profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration + adjustedWeight * 0.12f, 0f, MaxNormalAdmiration);
        profile.ProfessionalRespect = Mathf.Clamp(profile.ProfessionalRespect + adjustedWeight * 0.12f, 0f, MaxNormalRespect);
        profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment - adjustedWeight * 0.18f, 0f, 100f);
        profile.Protection = Mathf.Clamp(profile.Protection + adjustedWeight * 0.14f, 0f, MaxNormalProtection);
        AddCloseCareMemory(profile, memoryLabel, helper, helped, adjustedWeight);
        RecordWitnessedKindness(helper, helped, memoryLabel, adjustedWeight);
    }

    /// <summary>
    /// Neither pawn has to be a player-relation pawn here. Group and witness reactions run even
    /// when the attacker's own memory is throttled. Damage is clamped to 2..12, so a 20-damage hit
    /// acts as 12: Trust -5.4, Resentment +6.6, Rivalry +4.2 and Admiration -3.
    /// </summary>
    public static void RecordHarmfulEvent(Pawn attacker, Pawn victim, string memoryLabel, float damage)
    {
        if (attacker == null || victim == null || attacker == victim)
        {
            return;
        }

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return;
        }

        float cappedDamage = Mathf.Clamp(damage, 2f, 12f);
        BondProfile profile = component.GetOrCreate(attacker, victim);
        if (profile.AddMemoryThrottled(memoryLabel, -cappedDamage * 0.35f, 30000, attacker, victim))
        {
            profile.Trust = Mathf.Clamp(profile.Trust - cappedDamage * 0.45f, -100f, 100f);
            profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment + cappedDamage * 0.55f, 0f, 100f);
            profile.Rivalry = Mathf.Clamp(profile.Rivalry + cappedDamage * 0.35f, 0f, 100f);
            profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration - cappedDamage * 0.25f, 0f, 100f);
        }

        RecordGroupReaction(attacker, victim, cappedDamage);
        RecordWitnessedCruelty(attacker, victim, memoryLabel, cappedDamage);
    }

    /// <summary>
    /// Applies caller-supplied deltas to the actor–target profile, each scaled by 1.35 when the
    /// label is a care label and the pair is close, with positive stats stopping at the normal
    /// caps. After the stats, the method tries a care memory, a possible peace memory and a witness
    /// pass. Kindness is checked first, so a label matching both lists counts as kindness.
    /// </summary>
    public static void RecordDirectedSocialEvent(
        Pawn actor,
        Pawn target,
        string memoryLabel,
        float memoryWeight,
        float trustDelta,
        float respectDelta,
        float angerDelta,
        float admirationDelta,
        float rivalryDelta,
        int cooldownTicks)
    {
        if (actor == null || target == null || actor == target)
        {
            return;
        }
        if (!IsPlayerRelationPawn(actor) || !IsPlayerRelationPawn(target))
        {
            return;
        }

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return;
        }

        float careMultiplier = CareLabel(memoryLabel) ? CareMultiplier(actor, target) : 1f;
        float adjustedMemoryWeight = memoryWeight * careMultiplier;

        BondProfile profile = component.GetOrCreate(actor, target);
        if (!profile.AddMemoryThrottled(memoryLabel, adjustedMemoryWeight, cooldownTicks, actor, target))
        {
            return;
        }

        profile.Trust = Mathf.Clamp(profile.Trust + trustDelta * careMultiplier, -100f, MaxNormalTrust);
        profile.ProfessionalRespect = Mathf.Clamp(profile.ProfessionalRespect + respectDelta * careMultiplier, 0f, MaxNormalRespect);
        profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment + angerDelta * careMultiplier, 0f, 100f);
        profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration + admirationDelta * careMultiplier, 0f, MaxNormalAdmiration);
        profile.Rivalry = Mathf.Clamp(profile.Rivalry + rivalryDelta * careMultiplier, 0f, 100f);
        // Abs is taken because memoryWeight can be negative, while the care memory and witness
        // reactions expect a magnitude.
        AddCloseCareMemory(profile, memoryLabel, actor, target, Mathf.Abs(adjustedMemoryWeight));
        TryMakePeace(profile, memoryLabel, actor, target);

        if (KindnessLabel(memoryLabel))
        {
            RecordWitnessedKindness(actor, target, memoryLabel, Mathf.Abs(adjustedMemoryWeight));
        }
        else if (CrueltyLabel(memoryLabel))
        {
            RecordWitnessedCruelty(actor, target, memoryLabel, Mathf.Abs(adjustedMemoryWeight));
        }
    }

    /// <summary>
    /// Each spawned colonist in a current romantic relation with actor, other than the new partner,
    /// gets a "cheated on me" event from actor with a 120000-tick cooldown. That label contains
    /// "cheated", so witnesses react to it as cruelty.
    /// </summary>
    public static void RecordAffairIfAny(Pawn actor, Pawn newPartner)
    {
        if (actor == null || newPartner == null || actor == newPartner || !IsPlayerRelationPawn(actor))
        {
            return;
        }

        foreach (Pawn other in AllSpawnedColonists())
        {
            if (other == null || other == actor || other == newPartner || !IsRomanticRelation(actor, other))
            {
                continue;
            }
            RecordDirectedSocialEvent(actor, other, "cheated on me", -2.4f, -2.4f, -0.6f, 3f, -1.4f, 1.2f, 120000);
        }
    }

    /// <summary>
    /// Witnesses on the executor's map react if they are close to the executed pawn, supportively
    /// bonded to them, or within 18 cells. Close or bonded witnesses use severity 2.8, giving Trust
    /// -2.52, Resentment +3.08, Rivalry +1.26 and Admiration -1.26; other witnesses use 1.1. The
    /// executed pawn does not have to be a player-relation pawn.
    /// </summary>
    public static void RecordExecutionEvent(Pawn executor, Pawn executed)
    {
        if (executor == null || executed == null || executor == executed || executor.Map == null || !IsPlayerRelationPawn(executor))
        {
            return;
        }

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return;
        }

        foreach (Pawn witness in AllSpawnedColonists())
        {
            if (witness == null || witness == executor || witness == executed || witness.Map != executor.Map)
            {
                continue;
            }

            bool isClose = IsCloseRelation(witness, executed);
            bool isSocial = HasSupportiveBond(component, witness, executed);
            bool isNearby = witness.Position.DistanceTo(executed.Position) <= 18f;
            if (!isClose && !isSocial && !isNearby)
            {
                continue;
            }

            BondProfile profile = component.GetOrCreate(executor, witness);
            float severity = isClose || isSocial ? 2.8f : 1.1f;
            if (profile.AddMemoryThrottled(isClose || isSocial ? "executed someone close to me" : "witnessed execution", isClose || isSocial ? -2.8f : -1.1f, 120000, executor, witness))
            {
                profile.Trust = Mathf.Clamp(profile.Trust - severity * 0.9f, -100f, 100f);
                profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment + severity * 1.1f, 0f, 100f);
                profile.Rivalry = Mathf.Clamp(profile.Rivalry + severity * 0.45f, 0f, 100f);
                profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration - severity * 0.45f, 0f, 100f);
            }
        }
    }

    /// <summary>
    /// Only romantic relation names that do not start with Ex count. Names containing Spouse,
    /// Husband or Wife record a divorce and the rest a breakup, each with a 120000-tick cooldown.
    /// </summary>
    public static void RecordRelationEndedEvent(Pawn first, Pawn second, string relationDefName)
    {
        if (first == null || second == null || first == second || !IsPlayerRelationPawn(first) || !IsPlayerRelationPawn(second) || !RomanticRelationName(relationDefName))
        {
            return;
        }

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return;
        }

        string label = MarriageRelationName(relationDefName) ? "divorce" : "breakup";
        BondProfile profile = component.GetOrCreate(first, second);
        if (!profile.AddMemoryThrottled(label, -2.1f, 120000))
        {
            return;
        }
        profile.Trust = Mathf.Clamp(profile.Trust - 1.8f, -100f, 100f);
        profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment + 2.2f, 0f, 100f);
        profile.Rivalry = Mathf.Clamp(profile.Rivalry + 0.8f, 0f, 100f);
        profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration - 1.2f, 0f, 100f);
    }

    /// <summary>
    /// Fixed small gains with a 60000-tick cooldown; no witnesses react.
    /// </summary>
    public static void RecordSharedIntimacyEvent(Pawn first, Pawn second)
    {
        if (first == null || second == null || first == second || !IsPlayerRelationPawn(first) || !IsPlayerRelationPawn(second))
        {
            return;
        }

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return;
        }

        BondProfile profile = component.GetOrCreate(first, second);
        if (!profile.AddMemoryThrottled("shared intimacy", 1.2f, 60000))
        {
            return;
        }
        profile.Trust = Mathf.Clamp(profile.Trust + 0.9f, -100f, MaxNormalTrust);
        profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration + 1.1f, 0f, MaxNormalAdmiration);
        profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment - 0.8f, 0f, 100f);
        profile.Rivalry = Mathf.Clamp(profile.Rivalry - 0.4f, 0f, 100f);
    }

    /// <summary>
    /// The sign of the average opinion offset picks click or clash, with zero counting as a click,
    /// and magnitude sets the size. Example: offsets 3 and 1 average 2, alignment 2 adds 0.7 for
    /// 2.7, and a personality factor of 1.5 clamps to 1.35, giving 3.645. That yields a memory of
    /// +0.91 and Trust +1.28. Magnitude always lies between 0.375 and 5.4.
    /// </summary>
    public static void RecordPersonalityConversationEvent(Pawn first, Pawn second, float alignment, float firstOpinionOffset, float secondOpinionOffset, float personalityFactor)
    {
        if (first == null || second == null || first == second || !IsPlayerRelationPawn(first) || !IsPlayerRelationPawn(second))
        {
            return;
        }

        RimRelationsComponent component = Component;
        if (component == null)
        {
            return;
        }

        float averageOffset = (firstOpinionOffset + secondOpinionOffset) * 0.5f;
        float magnitude = Mathf.Clamp(Mathf.Abs(averageOffset) + Mathf.Abs(alignment) * 0.35f, 0.5f, 4f) * Mathf.Clamp(personalityFactor, 0.75f, 1.35f);
        BondProfile profile = component.GetOrCreate(first, second);
        if (averageOffset >= 0f)
        {
            if (!profile.AddMemoryThrottled("personality clicked", magnitude * 0.25f, 45000))
            {
                return;
            }
            profile.Trust = Mathf.Clamp(profile.Trust + magnitude * 0.35f, -100f, MaxNormalTrust);
            profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration + magnitude * 0.28f, 0f, MaxNormalAdmiration);
            profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment - magnitude * 0.22f, 0f, 100f);
            profile.Rivalry = Mathf.Clamp(profile.Rivalry - magnitude * 0.12f, 0f, 100f);
        }
        else
        {
            if (!profile.AddMemoryThrottled("personality clash", -magnitude * 0.25f, 45000))
            {
                return;
            }
            profile.Trust = Mathf.Clamp(profile.Trust - magnitude * 0.22f, -100f, 100f);
            profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment + magnitude * 0.35f, 0f, 100f);
            profile.Rivalry = Mathf.Clamp(profile.Rivalry + magnitude * 0.18f, 0f, 100f);
            profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration - magnitude * 0.12f, 0f, 100f);
        }
    }

    /// <summary>
    /// Witnesses close to the victim by relation or by bond react at any distance. Those with only
    /// a supportive bond must be within 18 cells. One message is posted when at least one witness
    /// reacts. Example: weight 10 for a close witness gives a -2.8 memory and a mood weight of
    /// 11.5, so Trust -2.07, Resentment +2.53 and Rivalry +1.38.
    /// </summary>
    private static void RecordGroupReaction(Pawn attacker, Pawn victim, float weight)
    {
        RimRelationsComponent component = Component;
        if (component == null || attacker == null || victim == null || attacker.Map == null)
        {
            return;
        }

        int reactions = 0;
        foreach (Pawn witness in AllSpawnedColonists())
        {
            if (witness == null || witness == attacker || witness == victim || witness.Map != attacker.Map || !IsPlayerRelationPawn(witness))
            {
                continue;
            }

            bool isClose = IsCloseRelation(witness, victim) || IsSociallyClose(component, witness, victim);
            bool isSupportive = HasSupportiveBond(component, witness, victim);
            if (!isClose && !isSupportive)
            {
                continue;
            }

            if (!isClose && witness.Position.DistanceTo(victim.Position) > 18f)
            {
                continue;
            }

            string label = isClose ? "hurt someone close to me" : "hurt my friend";
            float adjustedWeight = -weight * (isClose ? 0.28f : 0.20f);
            BondProfile profile = component.GetOrCreate(witness, attacker);
            if (profile.AddMemoryThrottled(label, adjustedWeight, 45000, attacker, witness))
            {
                float moodWeight = isClose ? weight * 1.15f : weight;
                profile.Trust = Mathf.Clamp(profile.Trust - moodWeight * 0.18f, -100f, 100f);
                profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment + moodWeight * 0.22f, 0f, 100f);
                profile.Rivalry = Mathf.Clamp(profile.Rivalry + moodWeight * 0.12f, 0f, 100f);
                reactions++;
            }
        }

        if (reactions > 0)
        {
            Messages.Message("RR_MessageFriendsColder".Translate(victim.LabelShortCap.Named("VICTIM"), attacker.LabelShortCap.Named("ATTACKER")), new TargetInfo(victim.Position, victim.Map), MessageTypeDefOf.NeutralEvent, historical: true);
        }
    }

    /// <summary>
    /// Maps the source weight into 0.3..1.6; for example, 13.5 × 0.18 = 2.43 clamps to 1.6.
    /// </summary>
    private static void RecordWitnessedKindness(Pawn helper, Pawn helped, string sourceLabel, float weight)
    {
        RecordWitnessReaction(helper, helped, KindnessReactionLabel(sourceLabel), Mathf.Clamp(weight * 0.18f, 0.3f, 1.6f), positive: true);
    }

    /// <summary>
    /// The weight becomes negative with a size of 0.4..2.2; for example, damage 12 × 0.22 = 2.64
    /// clamps to -2.2.
    /// </summary>
    private static void RecordWitnessedCruelty(Pawn actor, Pawn victim, string sourceLabel, float weight)
    {
        RecordWitnessReaction(actor, victim, CrueltyReactionLabel(sourceLabel), -Mathf.Clamp(weight * 0.22f, 0.4f, 2.2f), positive: false);
    }

    /// <summary>
    /// Uses the same close-or-supportive rule as group reactions, but with a 14-cell limit for
    /// supportive-only witnesses. Close witnesses get at least 0.6 for kindness, or at least 0.8 in
    /// size for cruelty. Kindness raises Trust and Respect and lowers Resentment; cruelty lowers
    /// Trust and raises Resentment and Rivalry, all scaled by the weight's magnitude.
    /// </summary>
    private static void RecordWitnessReaction(Pawn actor, Pawn affected, string label, float memoryWeight, bool positive)
    {
        RimRelationsComponent component = Component;
        if (component == null || actor == null || affected == null || actor.Map == null)
        {
            return;
        }

        foreach (Pawn witness in AllSpawnedColonists())
        {
            if (witness == null || witness == actor || witness == affected || witness.Map != actor.Map)
            {
                continue;
            }

            bool isClose = IsCloseRelation(witness, affected) || IsSociallyClose(component, witness, affected);
            bool isSupportive = HasSupportiveBond(component, witness, affected);
            if (!isClose && !isSupportive)
            {
                continue;
            }
            if (!isClose && witness.Position.DistanceTo(affected.Position) > 14f)
            {
                continue;
            }

            string reactionLabel = label;
            float adjustedWeight = memoryWeight;
            // For cruelty, Min keeps the more negative value, so -0.4 becomes -0.8 while -2.2
            // stays.
            if (!positive && isClose)
            {
                reactionLabel = label;
                adjustedWeight = Mathf.Min(memoryWeight, -0.8f);
            }
            else if (positive && isClose)
            {
                reactionLabel = label;
                adjustedWeight = Mathf.Max(memoryWeight, 0.6f);
            }

            BondProfile profile = component.GetOrCreate(witness, actor);
            if (!profile.AddMemoryThrottled(reactionLabel, adjustedWeight, 60000, actor, witness))
            {
                continue;
            }

            float magnitude = Mathf.Abs(adjustedWeight);
            if (positive)
            {
                profile.Trust = Mathf.Clamp(profile.Trust + magnitude * 0.7f, -100f, MaxNormalTrust);
                profile.ProfessionalRespect = Mathf.Clamp(profile.ProfessionalRespect + magnitude * 0.35f, 0f, MaxNormalRespect);
                profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment - magnitude * 0.35f, 0f, 100f);
            }
            else
            {
                profile.Trust = Mathf.Clamp(profile.Trust - magnitude * 0.8f, -100f, 100f);
                profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment + magnitude * 0.9f, 0f, 100f);
                profile.Rivalry = Mathf.Clamp(profile.Rivalry + magnitude * 0.35f, 0f, 100f);
            }
        }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this proceeds only for chat or deep-talk labels when
    /// Resentment or Rivalry is at least 8. The peace memory has its own 90000-tick cooldown.
    /// </summary>
    private static void TryMakePeace(BondProfile profile, string memoryLabel, Pawn actor, Pawn target)
    {
        if (profile == null || !PeaceMakingLabel(memoryLabel) || profile.HiddenResentment < 8f && profile.Rivalry < 8f)
        {
            return;
        }

        if (!profile.AddMemoryThrottled("made peace", 0.8f, 90000, actor, target))
        {
            return;
        }
        profile.HiddenResentment = Mathf.Clamp(profile.HiddenResentment - 1.4f, 0f, 100f);
        profile.Rivalry = Mathf.Clamp(profile.Rivalry - 0.6f, 0f, 100f);
        profile.Trust = Mathf.Clamp(profile.Trust + 0.5f, -100f, MaxNormalTrust);
    }

    /// <summary>
    /// Adds a "cared for me" memory only for care labels between close relations, with a weight of
    /// 0.4..1.5; for example, 13.5 × 0.15 = 2.03 clamps to 1.5. The throttle result is ignored, so
    /// a rejected care memory does not affect the caller.
    /// </summary>
    private static void AddCloseCareMemory(BondProfile profile, string memoryLabel, Pawn actor, Pawn target, float weight)
    {
        if (profile == null || !CareLabel(memoryLabel) || !IsCloseRelation(actor, target))
        {
            return;
        }

        profile.AddMemoryThrottled("cared for me", Mathf.Clamp(weight * 0.15f, 0.4f, 1.5f), 90000, actor, target);
    }

    private static bool HasSupportiveBond(RimRelationsComponent component, Pawn first, Pawn second)
    {
        return IsSupportiveBond(component?.TryGet(first, second));
    }

    /// <summary>
    /// Checks the bond profile first. Only when the profile is missing or weak does it fall back to
    /// first's vanilla opinion of second, read under the suppression flag, which must be 20 or
    /// more.
    /// </summary>
    private static bool IsSociallyClose(RimRelationsComponent component, Pawn first, Pawn second)
    {
        if (first == null || second == null || first == second)
        {
            return false;
        }

        BondProfile profile = component?.TryGet(first, second);
        if (profile != null && (profile.Trust >= 12f || profile.PersonalOpinion >= 25f || IsSupportiveBond(profile)))
        {
            return true;
        }
        if (first.relations == null)
        {
            return false;
        }

        SuppressVanillaOpinionBlend = true;
        int opinion;
        try
        {
            opinion = first.relations.OpinionOf(second);
        }
        finally
        {
            SuppressVanillaOpinionBlend = false;
        }
        return opinion >= 20;
    }

    private static float CareMultiplier(Pawn actor, Pawn target)
    {
        return IsCloseRelation(actor, target) ? 1.35f : 1f;
    }

    /// <summary>
    /// Matches relation defNames by substring, so any relation whose name contains one of these
    /// fragments counts as close, including names with an Ex prefix.
    /// </summary>
    private static bool IsCloseRelation(Pawn first, Pawn second)
    {
        if (first == null || second == null || first.relations == null)
        {
            return false;
        }

        foreach (PawnRelationDef relation in PawnRelationUtility.GetRelations(first, second))
        {
            string name = relation?.defName ?? "";
            if (name.Contains("Spouse") || name.Contains("Husband") || name.Contains("Wife") || name.Contains("Lover") || name.Contains("Fiance") ||
                name.Contains("Parent") || name.Contains("Child") || name.Contains("Sibling") || name.Contains("Kin") || name.Contains("Bond") ||
                name.Contains("Friend") || name.Contains("Companion"))
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsRomanticRelation(Pawn first, Pawn second)
    {
        if (first == null || second == null)
        {
            return false;
        }

        foreach (PawnRelationDef relation in PawnRelationUtility.GetRelations(first, second))
        {
            if (RomanticRelationName(relation?.defName))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The ordinal prefix check rejects names beginning with Ex before the substring test, so
    /// "ExSpouse" is not romantic while "Spouse" is.
    /// </summary>
    private static bool RomanticRelationName(string name)
    {
        return name != null && !name.StartsWith("Ex", StringComparison.Ordinal) && (name.Contains("Spouse") || name.Contains("Husband") || name.Contains("Wife") || name.Contains("Lover") || name.Contains("Fiance"));
    }

    private static bool MarriageRelationName(string name)
    {
        return name != null && (name.Contains("Spouse") || name.Contains("Husband") || name.Contains("Wife"));
    }

    /// <summary>
    /// Uses substring tests, so a label containing any of these fragments anywhere counts as care.
    /// </summary>
    private static bool CareLabel(string label)
    {
        return label != null && (label.Contains("treated") || label.Contains("rescued") || label.Contains("fed") || label.Contains("carried") || label.Contains("baby"));
    }

    /// <summary>
    /// Kindness covers every care label plus releases and recruitment.
    /// </summary>
    private static bool KindnessLabel(string label)
    {
        return label != null && (CareLabel(label) || label.Contains("released") || label.Contains("recruited"));
    }

    /// <summary>
    /// Routes directed events to cruelty witnesses; only labels containing one of these fragments
    /// qualify.
    /// </summary>
    private static bool CrueltyLabel(string label)
    {
        return label != null && (label.Contains("hurt")
            || label.Contains("hit")
            || label.Contains("fought")
            || label.Contains("insult")
            || label.Contains("slight")
            || label.Contains("enslaved")
            || label.Contains("executed")
            || label.Contains("arrested")
            || label.Contains("rejected")
            || label.Contains("broke up")
            || label.Contains("cheated"));
    }

    private static bool PeaceMakingLabel(string label)
    {
        return label != null && (label.Contains("chatted") || label.Contains("deep talk"));
    }

    /// <summary>
    /// The first matching fragment decides, so the order of checks matters; fed and baby share one
    /// reaction.
    /// </summary>
    private static string KindnessReactionLabel(string sourceLabel)
    {
        if (sourceLabel == null) return "helped someone close to me";
        if (sourceLabel.Contains("treated")) return "treated someone close to me";
        if (sourceLabel.Contains("rescued")) return "rescued someone close to me";
        if (sourceLabel.Contains("fed") || sourceLabel.Contains("baby")) return "fed someone close to me";
        if (sourceLabel.Contains("carried")) return "carried someone close to safety";
        if (sourceLabel.Contains("released")) return "released someone close to me";
        if (sourceLabel.Contains("recruited")) return "recruited someone close to me";
        return "helped someone close to me";
    }

    /// <summary>
    /// Checked in order, so a label holding both "insult" and "hit" reads as an insult.
    /// RecordHarmfulEvent sends its label here without the CrueltyLabel filter, so fragments
    /// outside that list, such as breakup or conversion, are still mapped.
    /// </summary>
    private static string CrueltyReactionLabel(string sourceLabel)
    {
        if (sourceLabel == null) return "hurt someone close to me";
        if (sourceLabel.Contains("insult")) return "insulted someone close to me";
        if (sourceLabel.Contains("slight")) return "slighted someone close to me";
        if (sourceLabel.Contains("fought")) return "fought someone close to me";
        if (sourceLabel.Contains("hit") || sourceLabel.Contains("hurt")) return "hurt someone close to me";
        if (sourceLabel.Contains("arrested")) return "arrested someone close to me";
        if (sourceLabel.Contains("enslaved")) return "enslaved someone close to me";
        if (sourceLabel.Contains("rejected")) return "rejected someone close to me";
        if (sourceLabel.Contains("broke up") || sourceLabel.Contains("breakup") || sourceLabel.Contains("divorce")) return "left someone close to me";
        if (sourceLabel.Contains("cheated")) return "cheated on someone close to me";
        if (sourceLabel.Contains("tried to convert")) return "pressured someone close to me";
        return "hurt someone close to me";
    }

    /// <summary>
    /// Adds 5 per skill where one pawn has at least 10 and the other at least 6, capped at 55, so
    /// 11 such skills reach the cap. Example: Cooking 12/7 and Mining 9/10 both count, for 10.
    /// </summary>
    private static float SharedWorkRespect(Pawn first, Pawn second)
    {
        if (first.skills == null || second.skills == null)
        {
            return 0f;
        }

        float score = 0f;
        foreach (SkillDef skill in DefDatabase<SkillDef>.AllDefsListForReading)
        {
            int firstLevel = first.skills.GetSkill(skill).Level;
            int secondLevel = second.skills.GetSkill(skill).Level;
            if ((firstLevel >= 10 && secondLevel >= 6) || (secondLevel >= 10 && firstLevel >= 6))
            {
                score += 5f;
            }
        }
        return Mathf.Clamp(score, 0f, MaxNormalRespect);
    }

    /// <summary>
    /// Example: an average opinion of 40 gives 14, and sharing a room adds 2 for 16 before the
    /// compat bonus. The result stays within -45..60.
    /// </summary>
    private static float TrustScore(Pawn first, Pawn second, float averageOpinion)
    {
        float score = averageOpinion * 0.35f;
        if (first.GetRoom(RegionType.Set_All) == second.GetRoom(RegionType.Set_All))
        {
            score += 2f;
        }
        score += RimPsycheCompatUtility.TrustBaselineBonus(first, second);
        return Mathf.Clamp(score, -45f, MaxNormalTrust);
    }

    /// <summary>
    /// Only negative opinion contributes: -50 gives 14, and either pawn having Bloodlust adds 2.
    /// The result stays within 0..60.
    /// </summary>
    private static float RivalryScore(Pawn first, Pawn second, float averageOpinion)
    {
        float score = averageOpinion < 0f ? -averageOpinion * 0.28f : 0f;
        if (first.story != null && second.story != null && first.story.traits != null && second.story.traits != null)
        {
            if (first.story.traits.HasTrait(TraitDefOf.Bloodlust) || second.story.traits.HasTrait(TraitDefOf.Bloodlust))
            {
                score += 2f;
            }
        }
        score += RimPsycheCompatUtility.RivalryBaselineBonus(first, second);
        return Mathf.Clamp(score, 0f, 60f);
    }

    /// <summary>
    /// Reads the profile's Rivalry and Trust after UpdateProfile has already stepped them this
    /// pass. Example: Rivalry 10, average opinion -25 and Trust -10 give 5 + 4 + 2.2 = 11.2 before
    /// trait and compat terms. The Greedy term adds only when PersonalOpinion is negative.
    /// </summary>
    private static float HiddenResentmentScore(Pawn first, Pawn second, BondProfile profile, float averageOpinion)
    {
        float score = profile.Rivalry * 0.5f;
        if (averageOpinion < 0f)
        {
            score += -averageOpinion * 0.16f;
        }
        if (profile.Trust < 0f)
        {
            score += -profile.Trust * 0.22f;
        }
        if (HasTrait(first, "Jealous") || HasTrait(second, "Jealous"))
        {
            score += profile.ProfessionalRespect * 0.12f;
        }
        if (HasTrait(first, "Greedy") || HasTrait(second, "Greedy"))
        {
            score += Mathf.Max(0f, profile.PersonalOpinion * -0.06f);
        }
        score += RimPsycheCompatUtility.ResentmentBaselineBonus(first, second);
        return Mathf.Clamp(score, 0f, 100f);
    }

    /// <summary>
    /// Example: Respect 20, opinion 30 and Trust 25 give 7 + 4.2 + 4 = 15.2, plus 2 if either pawn
    /// is Kind. The result is capped at 50.
    /// </summary>
    private static float SecretAdmirationScore(Pawn first, Pawn second, BondProfile profile, float averageOpinion)
    {
        float score = profile.ProfessionalRespect * 0.35f;
        if (averageOpinion > 0f)
        {
            score += averageOpinion * 0.14f;
        }
        if (profile.Trust > 0f)
        {
            score += profile.Trust * 0.16f;
        }
        if (HasTrait(first, "Kind") || HasTrait(second, "Kind"))
        {
            score += 2f;
        }
        score += RimPsycheCompatUtility.AdmirationBaselineBonus(first, second);
        return Mathf.Clamp(score, 0f, MaxNormalAdmiration);
    }

    /// <summary>
    /// Takes the stronger direction of protection, then subtracts half of any negative Trust: a
    /// role score of 40 with Trust -20 gives 30. The result is capped at 60.
    /// </summary>
    private static float ProtectionScore(Pawn first, Pawn second, BondProfile profile)
    {
        float score = Mathf.Max(ProtectionRoleScore(first, second), ProtectionRoleScore(second, first));
        if (profile.Trust < 0f)
        {
            score += profile.Trust * 0.5f;
        }
        return Mathf.Clamp(score, 0f, MaxNormalProtection);
    }

    /// <summary>
    /// Melee plus Shooting level, plus 6 for Brawler and minus 6 for Wimp; the score can be
    /// negative.
    /// </summary>
    private static float CombatScore(Pawn pawn)
    {
        if (pawn == null || pawn.skills == null)
        {
            return 0f;
        }

        float score = pawn.skills.GetSkill(SkillDefOf.Melee).Level + pawn.skills.GetSkill(SkillDefOf.Shooting).Level;
        if (HasTrait(pawn, "Brawler"))
        {
            score += 6f;
        }
        if (HasTrait(pawn, "Wimp"))
        {
            score -= 6f;
        }
        return score;
    }

    /// <summary>
    /// Threshold memories with 60000-tick cooldowns. Resentment of 45 or more meets both anger
    /// thresholds and adds both "got angry" and "old grudge".
    /// </summary>
    private static void UpdateSocialMemories(BondProfile profile)
    {
        if (IsFriendlyRival(profile))
        {
            profile.AddMemoryThrottled("friendly contest", 1f, 60000);
        }
        if (profile.Protection >= 18f && profile.Trust >= 4f)
        {
            profile.AddMemoryThrottled("felt safe", 1f, 60000);
        }
        if (profile.SecretAdmiration >= 22f && profile.HiddenResentment < 12f)
        {
            profile.AddMemoryThrottled("admired them", 0.8f, 60000);
        }
        if (profile.HiddenResentment >= 24f)
        {
            profile.AddMemoryThrottled("got angry", -2f, 60000);
        }
        if (profile.HiddenResentment >= 45f)
        {
            profile.AddMemoryThrottled("old grudge", -4f, 60000);
        }
    }

    /// <summary>
    /// Steps current by up to maxDelta without passing target. Example: 10 toward 10.05 with a step
    /// of 0.08 ends at 10.05, and 10 toward 5 ends at 9.92. A value equal to target stays put, and
    /// a value above 100 drops to 100 when moving down.
    /// </summary>
    private static float MoveToward(float current, float target, float maxDelta)
    {
        if (current < target)
        {
            return Mathf.Clamp(current + maxDelta, -100f, target);
        }
        return Mathf.Clamp(current - maxDelta, target, 100f);
    }

    /// <summary>
    /// Caps only the upper side of the four positive stats. Trust can still go as low as -100, and
    /// Rivalry and HiddenResentment are not touched here.
    /// </summary>
    private static void ClampNormalPositiveStats(BondProfile profile)
    {
        profile.Trust = Mathf.Clamp(profile.Trust, -100f, MaxNormalTrust);
        profile.ProfessionalRespect = Mathf.Clamp(profile.ProfessionalRespect, 0f, MaxNormalRespect);
        profile.SecretAdmiration = Mathf.Clamp(profile.SecretAdmiration, 0f, MaxNormalAdmiration);
        profile.Protection = Mathf.Clamp(profile.Protection, 0f, MaxNormalProtection);
    }

    /// <summary>
    /// Stores when a bonus was computed and its value. Entries are replaced with new objects rather
    /// than updated in place.
    /// </summary>
    private sealed class SupportBonusCacheEntry
    {
        public int Tick;
        public float Bonus;
    }
}
