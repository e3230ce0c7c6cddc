/*
 * Merges the ability buttons of several selected pawns into one button. When that button is
 * clicked, it offers a float menu that casts with one chosen pawn or with every castable pawn.
 * PrepareGroupUiState runs over a gizmo group and treats its first command as the anchor. When a
 * rebuild is due, it gathers the group's abilities, without duplicates, into the anchor's state.
 * It then copies the counts, the corner label and the disabled state into each member's state and
 * command. GetCandidates reads the anchor's list back for a member, falling back to that member's
 * own ability, and ProcessInputMultiCaster turns those candidates into menu rows.
 */
using RimWorld;
using RimWorld.Planet;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace Brarevel.CleanCommandBar;

internal static class AbilityCommandHelper
{
    /// <summary>
    /// One float-menu row: the ability, whether GizmoDisabled reported it unusable when the menu
    /// was built, that reason, and the short pawn name used both for sorting and for the row text.
    /// </summary>
    private struct MenuEntry
    {
        public Ability Ability;

        public bool Unusable;

        public string Reason;

        public string PawnName;
    }

    /// <summary>
    /// Shared buffer that each ProcessInputMultiCaster call clears and refills instead of
    /// allocating a new list per click.
    /// </summary>
    private static readonly List<MenuEntry> ScratchMenuEntries = new List<MenuEntry>(32);

    /// <summary>
    /// Keeps state.Single holding exactly the command's current ability, or empty when it has none,
    /// and returns true only when it had to change the list; an ability already in place by
    /// reference is left alone, so the list is not cleared and refilled on every call.
    /// </summary>
    private static bool SyncSingleCandidate(Command_Ability command, CommandAbility_State state)
    {
        var ability = command?.Ability;
        if (ability == null)
        {
            if (state.Single.Count == 0)
            {
                return false;
            }

            state.Single.Clear();
            return true;
        }

        if (state.Single.Count == 1 && ReferenceEquals(state.Single[0], ability))
        {
            return false;
        }

        state.Single.Clear();
        state.Single.Add(ability);
        return true;
    }

    /// <summary>
    /// Returns the abilities a click on this command chooses between. The anchor's Grouped list is
    /// used only when this member carries the anchor's current GroupVersion and that list holds at
    /// least two abilities. For example, a pawn left out after the anchor rebuilt keeps an older
    /// GroupVersionSeen and gets just its own ability. The list returned is the stored state
    /// itself.
    /// </summary>
    internal static List<Ability> GetCandidates(Command_Ability command, CommandAbility_State state)
    {
        SyncSingleCandidate(command, state);

        var anchor = state.GroupAnchor;
        if (anchor != null
            && CleanCommandBarState.AbilityStates.TryGetValue(anchor, out var anchorState)
            && state.GroupVersionSeen == anchorState.GroupVersion
            && anchorState.Grouped.Count > 1)
        {
            return anchorState.Grouped;
        }

        return state.Single;
    }

    /// <summary>
    /// Copies GroupedScratch into Grouped in place, so a Grouped reference already handed out by
    /// GetCandidates sees the new contents; the reference check stops a list from being copied onto
    /// itself, which would clear it first.
    /// </summary>
    private static void SyncAnchorGroupedIfChanged(CommandAbility_State anchorState)
    {
        if (anchorState == null)
        {
            return;
        }

        var grouped = anchorState.Grouped;
        var scratch = anchorState.GroupedScratch;
        if (ReferenceEquals(grouped, scratch))
        {
            return;
        }

        grouped.Clear();

        int count = scratch.Count;
        if (grouped.Capacity < count)
        {
            grouped.Capacity = count;
        }

        for (int i = 0; i < count; i++)
        {
            grouped.Add(scratch[i]);
        }
    }

    /// <summary>
    /// The group's first command acts as anchor and holds the grouped list and counts; every member
    /// is then stamped with that anchor, its version and copies of the counts. A null group, an
    /// empty group or a null anchor does nothing.
    /// </summary>
    internal static void PrepareGroupUiState(List<Command_Ability> group, float sec)
    {
        if (group == null || group.Count == 0)
        {
            return;
        }

        Command_Ability anchor = group[0];
        if (anchor == null)
        {
            return;
        }

        var anchorState = CleanCommandBarState.AbilityStates.GetOrCreateValue(anchor);
        // When no rebuild is due, the total, available count and reason cached on the anchor by an
        // earlier rebuild are reused unchanged for the member updates below.
        bool needRebuild = TimeThrottle.ShouldRebuild(ref anchorState.NextRebuildAtSec, 1f);
        int total = anchorState.CachedTotal;
        int available = anchorState.CachedAvailable;
        string firstReason = anchorState.CachedFirstReason;

        if (needRebuild)
        {
            anchorState.GroupedScratch.Clear();
            anchorState.GroupedSet.Clear();

            // Order-independent identity of the grouped abilities, built by XOR of their identity
            // hashes: abilities hashing to 5 and 3 give 6 in either order, so the same set seen in
            // a new order does not bump GroupVersion.
            int groupHash = 0;

            if (group.Count == 1)
            {
                Ability single = anchor.Ability;
                if (single != null)
                {
                    anchorState.GroupedScratch.Add(single);
                    groupHash = RuntimeHelpers.GetHashCode(single);
                    total = 1;
                    if (!single.GizmoDisabled(out var reason))
                    {
                        available = 1;
                        firstReason = null;
                    }
                    else
                    {
                        available = 0;
                        firstReason = reason;
                    }
                }
                else
                {
                    total = 0;
                    available = 0;
                    firstReason = null;
                }
            }
            else
            {
                total = 0;
                available = 0;
                firstReason = null;
                for (int i = 0; i < group.Count; i++)
                {
                    var command = group[i];
                    if (command == null)
                    {
                        continue;
                    }

                    var ability = command.Ability;
                    // GroupedSet drops an ability that appears twice, which keeps total correct
                    // and stops a repeated ability from XOR-ing itself out of groupHash.
                    if (ability == null || !anchorState.GroupedSet.Add(ability))
                    {
                        continue;
                    }

                    anchorState.GroupedScratch.Add(ability);
                    groupHash ^= RuntimeHelpers.GetHashCode(ability);
                    total++;
                    // Only the first non-empty reason from a disabled ability is kept; with three
                    // abilities where the second and third are disabled, the second one's reason
                    // becomes the tooltip.
                    if (!ability.GizmoDisabled(out var reason))
                    {
                        available++;
                    }
                    else if (firstReason == null && !GenText.NullOrEmpty(reason))
                    {
                        firstReason = reason;
                    }
                }

                if (anchorState.GroupedScratch.Count == 0 && anchor.Ability != null)
                {
                    Ability single = anchor.Ability;
                    anchorState.GroupedScratch.Add(single);
                    groupHash = RuntimeHelpers.GetHashCode(single);
                    total = 1;
                    if (single.GizmoDisabled(out firstReason))
                    {
                        available = 0;
                    }
                    else
                    {
                        available = 1;
                        firstReason = null;
                    }
                }
            }

            anchorState.CachedTotal = total;
            anchorState.CachedAvailable = available;
            anchorState.CachedFirstReason = firstReason;
            // The corner label exists only for real groups; with 2 of 3 castable it is the
            // translated CastableCount, a line break, then "2 / 3".
            anchorState.CachedTopRightLabel = total > 1
                ? $"{"CleanCommandBar.CastableCount".Translate()}:\n{available} / {total}"
                : null;

            // Grouped and GroupVersion change only when the set of abilities changes; the bumped
            // version is what lets members stamped below pass the version check in GetCandidates,
            // while commands left out keep their older stamp.
            if (anchorState.LastSyncedHash != groupHash)
            {
                SyncAnchorGroupedIfChanged(anchorState);
                anchorState.LastSyncedHash = groupHash;
                anchorState.GroupVersion++;
            }
        }

        // The group counts as disabled only when none of its abilities is castable; the reason
        // falls back to the generic DisabledCommand text and is capitalized.
        bool nextDisabled = available <= 0;
        string nextDisabledReason = nextDisabled
            ? GenText.CapitalizeFirst(firstReason ?? "DisabledCommand".Translate().ToString())
            : null;
        int groupVersion = anchorState.GroupVersion;

        for (int i = 0; i < group.Count; i++)
        {
            var member = group[i];
            if (member == null)
            {
                continue;
            }

            var memberState = CleanCommandBarState.AbilityStates.GetOrCreateValue(member);
            memberState.GroupAnchor = anchor;
            memberState.GroupVersionSeen = groupVersion;
            SyncSingleCandidate(member, memberState);
            memberState.CachedTotal = total;
            memberState.CachedAvailable = available;
            memberState.CachedFirstReason = firstReason;
            memberState.CachedTopRightLabel = anchorState.CachedTopRightLabel;

            // Command fields are written only when the prepared value differs from the last one
            // stored for this member, so an unchanged group leaves the command untouched.
            bool changed = memberState.PreparedDisabled != nextDisabled
                           || !string.Equals(memberState.PreparedDisabledReason, nextDisabledReason);
            memberState.PreparedDisabled = nextDisabled;
            memberState.PreparedDisabledReason = nextDisabledReason;
            if (changed)
            {
                Reflected.DisabledRef(member) = nextDisabled;
                member.disabledReason = nextDisabledReason;
            }
        }
    }

    /// <summary>
    /// Reads the values PrepareGroupUiState copied onto this command; returns false with zeros and
    /// a null label when the command is null or no state was ever created for it.
    /// </summary>
    internal static bool TryGetPreparedUiState(Command_Ability command, out int available, out int total, out string topRightLabel)
    {
        available = 0;
        total = 0;
        topRightLabel = null;
        if (command == null
            || !CleanCommandBarState.AbilityStates.TryGetValue(command, out var state))
        {
            return false;
        }

        total = state.CachedTotal;
        available = state.CachedAvailable;
        topRightLabel = state.CachedTopRightLabel;
        return true;
    }

    /// <summary>
    /// Status for one caster. An unusable caster shows its capitalized reason, or the generic text
    /// when the reason is empty. A usable caster shows its remaining cooldown as a period when it
    /// is above zero, and otherwise an empty string.
    /// </summary>
    private static string BuildStatusText(Ability ability, bool unusable, string reason)
    {
        if (unusable)
        {
            return GenText.NullOrEmpty(reason)
                ? "DisabledCommand".Translate().ToString()
                : GenText.CapitalizeFirst(reason);
        }

        if (ability != null)
        {
            int remaining = ability.CooldownTicksRemaining;
            if (remaining > 0)
            {
                return $"{"StatsReport_Cooldown".Translate()}: {remaining.ToStringTicksToPeriod()}";
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Psycasts show neural heat and psyfocus cost, each only when above float.Epsilon and joined
    /// by " / "; other abilities show their gizmo extra label as charges, or nothing when that
    /// label is empty.
    /// </summary>
    private static string BuildExtraText(Ability ability)
    {
        if (ability == null || ability.def == null)
        {
            return string.Empty;
        }

        if (ability is Psycast)
        {
            var def = ability.def;
            string extra = string.Empty;
            if (def.EntropyGain > float.Epsilon)
            {
                extra += $"{"NeuralHeatLetter".Translate()}: {def.EntropyGain}";
            }

            if (def.PsyfocusCost > float.Epsilon)
            {
                if (!extra.NullOrEmpty())
                {
                    extra += " / ";
                }

                // When a comp overrides the cost, a near-zero PsyfocusCostRange span shows only
                // PsyfocusCostPercentMax; otherwise the range minimum is multiplied by 100 and
                // followed by a dash and that maximum, so a minimum of 0.1 gives "10-" before it.
                var psyfocusCost = def.AnyCompOverridesPsyfocusCost
                    ? def.PsyfocusCostRange.Span <= float.Epsilon
                        ? def.PsyfocusCostPercentMax
                        : $"{(def.PsyfocusCostRange.min * 100)}-{def.PsyfocusCostPercentMax}"
                    : def.PsyfocusCostPercent;
                extra += $"{"PsyfocusLetter".Translate()}: {psyfocusCost}";
            }

            return extra;
        }

        string label = ability.GizmoExtraLabel;
        return GenText.NullOrEmpty(label) ? string.Empty : $"{"Charges".Translate()}: {label}";
    }

    /// <summary>
    /// Starts one ability. An ability that needs a map target opens the targeter with the ability's
    /// verb. One that needs a world tile jumps the camera to the world and opens the world
    /// targeter, which queues the cast job once ValidateGlobalTarget accepts the tile. An
    /// untargeted ability queues the job on its caster with an invalid target.
    /// </summary>
    private static void StartCast(Ability ability)
    {
        if (ability == null || ability.def == null)
        {
            return;
        }

        if (ability.def.targetRequired)
        {
            Find.DesignatorManager.Deselect();
            if (!ability.def.targetWorldCell)
            {
                Find.Targeter.BeginTargeting(ability.verb, null);
                return;
            }

            CameraJumper.TryJump(CameraJumper.GetWorldTarget(ability.pawn));
            Find.WorldTargeter.BeginTargeting(t =>
                {
                    if (ability.ValidateGlobalTarget(t))
                    {
                        ability.QueueCastingJob(t);
                        return true;
                    }

                    return false;
                }, true, ability.def.uiIcon, !ability.pawn.IsCaravanMember(), null, ability.WorldMapExtraLabel,
                ability.ValidateGlobalTarget);
            return;
        }

        ability.QueueCastingJob(ability.pawn, LocalTargetInfo.Invalid);
    }

    /// <summary>
    /// Handles a click on a merged ability button. It returns true, letting vanilla ProcessInput
    /// run, when there is at most one candidate or fewer than two non-null entries. Otherwise it
    /// shows the caster menu and returns false, so the vanilla handler is skipped.
    /// </summary>
    internal static bool ProcessInputMultiCaster(Command_Ability command, Event ev)
    {
        var state = CleanCommandBarState.AbilityStates.GetOrCreateValue(command);
        var candidates = GetCandidates(command, state);
        if (candidates.Count <= 1)
        {
            return true;
        }

        command.CurActivateSound?.PlayOneShotOnCamera();
        SoundDefOf.Tick_Tiny.PlayOneShotOnCamera();

        var entries = ScratchMenuEntries;
        entries.Clear();
        int castableCount = 0;
        for (int i = 0; i < candidates.Count; i++)
        {
            var ability = candidates[i];
            if (ability == null)
            {
                continue;
            }

            bool unusable = ability.GizmoDisabled(out string reason);
            if (!unusable)
            {
                castableCount++;
            }

            // Prefers the pawn's short name, then its short label, then the translated Unknown
            // text.
            string pawnName = ability.pawn?.Name?.ToStringShort
                              ?? ability.pawn?.LabelShortCap
                              ?? "Unknown".Translate();
            entries.Add(new MenuEntry
            {
                Ability = ability,
                Unusable = unusable,
                Reason = reason,
                PawnName = pawnName
            });
        }

        if (entries.Count <= 1)
        {
            return true;
        }

        var options = new List<FloatMenuOption>(entries.Count + 1);
        bool hasDestinationTarget = command.Ability?.verb?.DestinationSelector != null;
        // Cast all is offered only with two or more castable entries, and only for abilities that
        // target neither a world tile nor a destination selector, because just one local target is
        // passed on to the other casters.
        if (castableCount > 1 && !command.Ability.def.targetWorldCell && !hasDestinationTarget)
        {
            options.Add(new FloatMenuOption($"{"CleanCommandBar.CastAll".Translate() + $": {castableCount}"}", delegate
            {
                MenuEntry first = default;
                for (int j = 0; j < entries.Count; j++)
                {
                    if (!entries[j].Unusable)
                    {
                        first = entries[j];
                        break;
                    }
                }

                if (first.Ability == null)
                {
                    return;
                }

                // Untargeted abilities start every castable entry at once, each on its own caster.
                if (!first.Ability.def.targetRequired)
                {
                    for (int j = 0; j < entries.Count; j++)
                    {
                        var entry = entries[j];
                        if (!entry.Unusable)
                        {
                            entry.Ability.verb.TryStartCastOn(entry.Ability.verb.Caster);
                        }
                    }

                    return;
                }

                // For a targeted ability, the first castable entry drives the normal targeter, and
                // the targeter's finish action is wrapped: the original action runs first, then
                // the other castable entries are ordered to force-target the same target.
                StartCast(first.Ability);
                Targeter targeter = Find.Targeter;
                var originalAction = Reflected.ActionWhenFinishedRef(targeter);
                Reflected.ActionWhenFinishedRef(targeter) = delegate
                {
                    originalAction?.Invoke();
                    // The finish action also runs when targeting is cancelled, so only a left
                    // click sends the others.
                    Event current = Event.current;
                    if (current == null || current.type != EventType.MouseDown || current.button != 0)
                    {
                        return;
                    }

                    // The finish action takes no arguments, so the target is read again from under
                    // the mouse through the targeter's reflected method; an invalid target orders
                    // nothing.
                    LocalTargetInfo currentTarget =
                        (LocalTargetInfo)Reflected.MI_CurrentTargetUnderMouse.Invoke(targeter, new object[] { false });
                    if (currentTarget.IsValid)
                    {
                        for (int j = 0; j < entries.Count; j++)
                        {
                            var entry = entries[j];
                            if (!entry.Unusable && entry.Ability != first.Ability)
                            {
                                entry.Ability.verb.OrderForceTarget(currentTarget);
                            }
                        }
                    }
                };
            }, MenuOptionPriority.High));
        }

        // Castable entries sort before unusable ones because false compares below true, then by
        // ordinal pawn name; Cast all was added to options earlier and stays at the top.
        entries.Sort(delegate(MenuEntry x, MenuEntry y)
        {
            int usabilityOrder = x.Unusable.CompareTo(y.Unusable);
            return usabilityOrder != 0 ? usabilityOrder : string.CompareOrdinal(x.PawnName, y.PawnName);
        });
        for (int i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            var ability = entry.Ability;
            string statusText = BuildStatusText(ability, entry.Unusable, entry.Reason);
            string extra = entry.Unusable ? string.Empty : BuildExtraText(ability);
            // For example, a castable pawn with a cooldown and charges reads "Name - <cooldown> |
            // <charges>", while a pawn with neither reads just "Name".
            string extraText = extra.NullOrEmpty() ? string.Empty : (statusText.NullOrEmpty() ? "" : " | ") + extra;
            string optionText = entry.PawnName + (statusText.NullOrEmpty() && extraText.NullOrEmpty() ? "" : " - ") + statusText + extraText;
            if (entry.Unusable)
            {
                // Unusable rows get a null action, so choosing them does nothing.
                options.Add(new FloatMenuOption(optionText, null));
                continue;
            }

            var captured = ability;
            // Hovering a row points the preview at that caster; choosing the row clears the
            // preview, then starts the cast.
            options.Add(new FloatMenuOption(
                optionText,
                delegate
                {
                    FloatMenuHoverPreview.SetAbility(null);
                    StartCast(captured);
                },
                MenuOptionPriority.Default,
                delegate { FloatMenuHoverPreview.SetAbility(captured); }));
        }

        Find.WindowStack.Add(new FloatMenu(options));
        return false;
    }
}
