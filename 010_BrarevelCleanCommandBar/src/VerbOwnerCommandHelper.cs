/*
 * Verb-owner commands from a vanilla gizmo group are gathered under the first command, the anchor.
 * The code counts how many are usable, and a click turns into a menu for choosing the pawn.
 * PrepareGroupUiState rebuilds the anchor's grouped list on a throttle and stamps every member's
 * state with the anchor, the group version, the counts, the top-right label and the disabled
 * state. GetCandidates gives a member the anchor's grouped list only while its stamped version is
 * current. ProcessInputMultiCaster uses those candidates to build per-pawn rows and an optional
 * cast-all row. All per-command state is kept in CleanCommandBarState.VerbOwnerStates, keyed by
 * command.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace Brarevel.CleanCommandBar
{
    internal static class VerbOwnerCommandHelper
    {
        /// <summary>
        /// One menu row, filled when the menu is built: the command, whether it was usable then,
        /// its failure reason, and the pawn name used for sorting and labels.
        /// </summary>
        private struct MenuEntry
        {
            public Command_VerbOwner Command;
            public bool Unusable;
            public string Reason;
            public string PawnName;
        }

        /// <summary>
        /// Reads the command's comp field; that comp's Wearer and CanBeUsed decide whether the
        /// command is usable.
        /// </summary>
        private static readonly AccessTools.FieldRef<Command_VerbOwner, CompApparelVerbOwner> CompRef = AccessTools.FieldRefAccess<Command_VerbOwner, CompApparelVerbOwner>("comp");
        /// <summary>
        /// This list is reused by every menu to avoid allocating; ProcessInputMultiCaster clears it
        /// at the start of each call.
        /// </summary>
        private static readonly List<MenuEntry> ScratchMenuEntries = new List<MenuEntry>(32);

        internal static CompApparelVerbOwner GetComp(Command_VerbOwner command)
        {
            return command == null ? null : CompRef(command);
        }
        /// <summary>
        /// Makes state.Single hold exactly the given command, or nothing when the command is null,
        /// and returns whether the list had to change. A one-element list that already holds the
        /// same reference is left alone and returns false.
        /// </summary>
        private static bool SyncSingleCandidate(Command_VerbOwner command, CommandVerbOwner_State state)
        {
            if (command == null)
            {
                if (state.Single.Count == 0) return false;
                state.Single.Clear();
                return true;
            }
            if (state.Single.Count == 1 && ReferenceEquals(state.Single[0], command)) return false;
            state.Single.Clear();
            state.Single.Add(command);
            return true;
        }
        /// <summary>
        /// Returns the anchor's Grouped list only when three things hold: the state has an anchor,
        /// the anchor's GroupVersion equals the version this member last saw, and the group has
        /// more than one command. Otherwise it returns the member's own single-command list.
        /// </summary>
        internal static List<Command_VerbOwner> GetCandidates(Command_VerbOwner command, CommandVerbOwner_State state)
        {
            SyncSingleCandidate(command, state);
            var anchor = state.GroupAnchor;
            // Example: a member stamped with version 3 falls back to itself once the anchor moves
            // to 4, and stays that way until the next PrepareGroupUiState stamps 4 on it.
            if (anchor != null && CleanCommandBarState.VerbOwnerStates.TryGetValue(anchor, out var anchorState) && state.GroupVersionSeen == anchorState.GroupVersion && anchorState.Grouped.Count > 1) return anchorState.Grouped;
            return state.Single;
        }
        /// <summary>
        /// Copies GroupedScratch into Grouped in place, so the Grouped list object that
        /// GetCandidates hands out stays the same. Nothing is copied when both fields refer to one
        /// list.
        /// </summary>
        private static void SyncAnchorGroupedIfChanged(CommandVerbOwner_State anchorState)
        {
            if (anchorState == null) return;

            var grouped = anchorState.Grouped;
            var scratch = anchorState.GroupedScratch;
            if (ReferenceEquals(grouped, scratch)) return;

            grouped.Clear();
            int need = scratch.Count;
            if (grouped.Capacity < need) grouped.Capacity = need;
            for (int i = 0; i < need; i++) grouped.Add(scratch[i]);
        }
        /// <summary>
        /// group[0] is the anchor, and the anchor's state holds the cached counts. They are
        /// recomputed only when the anchor's one-second throttle fires; between rebuilds the last
        /// cached values are pushed to the members unchanged.
        /// </summary>
        internal static void PrepareGroupUiState(List<Command_VerbOwner> group, float sec)
        {
            if (group == null || group.Count == 0) return;
            var anchorCommand = group[0];
            if (anchorCommand == null) return;
            var anchorState = CleanCommandBarState.VerbOwnerStates.GetOrCreateValue(anchorCommand);
            bool shouldRebuild = TimeThrottle.ShouldRebuild(ref anchorState.NextRebuildAtSec);
            int total = anchorState.CachedTotal;
            int available = anchorState.CachedAvailable;
            string firstReason = anchorState.CachedFirstReason;
            if (shouldRebuild)
            {
                anchorState.GroupedScratch.Clear();
                anchorState.GroupedSet.Clear();
                int newHash = 0;

                // A lone command skips the de-duplication set: total is 1, and available is 1 or
                // 0, with the command's own reason when it is 0.
                if (group.Count == 1)
                {
                    anchorState.GroupedScratch.Add(anchorCommand);
                    newHash = RuntimeHelpers.GetHashCode(anchorCommand);
                    total = 1;

                    if (IsUsable(anchorCommand, out var r0))
                    {
                        available = 1;
                        firstReason = null;
                    }
                    else
                    {
                        available = 0;
                        firstReason = r0;
                    }
                }
                else
                {
                    total = 0;
                    available = 0;
                    firstReason = null;

                    for (int i = 0; i < group.Count; i++)
                    {
                        var cmd = group[i];
                        if (cmd == null) continue;
                        // GroupedSet drops repeats, so a command listed twice is counted once; for
                        // example, [A, B, A] gives a total of 2.
                        if (!anchorState.GroupedSet.Add(cmd)) continue;

                        anchorState.GroupedScratch.Add(cmd);
                        // XOR of the identity hashes gives a membership fingerprint that ignores
                        // order, so [A, B] and [B, A] give the same value. It is compared below to
                        // decide whether Grouped must be resynced.
                        newHash ^= RuntimeHelpers.GetHashCode(cmd);
                        total++;

                        // Only the first non-empty reason among unusable commands becomes the
                        // group's reason.
                        if (IsUsable(cmd, out var r))
                        {
                            available++;
                        }
                        else if (firstReason == null && !r.NullOrEmpty())
                        {
                            firstReason = r;
                        }
                    }

                    // If nothing was added, the anchor alone is used, so GroupedScratch is not
                    // left empty.
                    if (anchorState.GroupedScratch.Count == 0)
                    {
                        anchorState.GroupedScratch.Add(anchorCommand);
                        newHash = RuntimeHelpers.GetHashCode(anchorCommand);
                        total = 1;

                        if (IsUsable(anchorCommand, out var r0))
                        {
                            available = 1;
                            firstReason = null;
                        }
                        else
                        {
                            available = 0;
                            firstReason = r0;
                        }
                    }
                }
                anchorState.CachedTotal = total;
                anchorState.CachedAvailable = available;
                anchorState.CachedFirstReason = firstReason;
                // The count label exists only for two or more commands. For example, total 3 with
                // 2 usable gives the translated prefix, a line break, then "2 / 3".
                anchorState.CachedTopRightLabel = total > 1
                    ? $"{"CleanCommandBar.CastableCount".Translate()}:\n{available} / {total}"
                    : null;
                // Grouped and GroupVersion change only when the fingerprint differs. A version
                // bump makes every earlier GroupVersionSeen stale until the loop below stamps the
                // new one.
                if (anchorState.LastSyncedHash != newHash)
                {
                    SyncAnchorGroupedIfChanged(anchorState);
                    anchorState.LastSyncedHash = newHash;
                    anchorState.GroupVersion++;
                }
            }
            // The whole group is disabled only when no member is usable. The reason falls back to
            // the generic disabled text and is capitalized.
            bool disabled = available <= 0;
            string reason = disabled ? (firstReason ?? "DisabledCommand".Translate().ToString()).CapitalizeFirst() : null;
            int version = anchorState.GroupVersion;
            // Every member, the anchor included, is pointed at the anchor and stamped with the
            // current version, so GetCandidates on any of them can return the shared list.
            for (int i = 0; i < group.Count; i++)
            {
                var member = group[i];
                if (member == null) continue;
                var memberState = CleanCommandBarState.VerbOwnerStates.GetOrCreateValue(member);
                memberState.GroupAnchor = anchorCommand;
                memberState.GroupVersionSeen = version;
                SyncSingleCandidate(member, memberState);
                memberState.CachedTotal = total;
                memberState.CachedAvailable = available;
                memberState.CachedFirstReason = firstReason;
                memberState.CachedTopRightLabel = anchorState.CachedTopRightLabel;
                // The gizmo's disabled flag and reason are written only when they differ from the
                // last prepared values, so unchanged passes skip those writes.
                bool changed = memberState.PreparedDisabled != disabled || !string.Equals(memberState.PreparedDisabledReason, reason, System.StringComparison.Ordinal);
                memberState.PreparedDisabled = disabled;
                memberState.PreparedDisabledReason = reason;
                if (!changed) continue;
                Reflected.DisabledRef(member) = disabled;
                member.disabledReason = reason;
            }
        }
        /// <summary>
        /// Reads the counts cached by PrepareGroupUiState. If the command has no state entry yet,
        /// it returns false with zeros and a null label.
        /// </summary>
        internal static bool TryGetPreparedUiState(Command_VerbOwner command, out int available, out int total, out string topRightLabel)
        {
            available = 0;
            total = 0;
            topRightLabel = null;

            if (command == null) return false;
            if (!CleanCommandBarState.VerbOwnerStates.TryGetValue(command, out var state)) return false;

            total = state.CachedTotal;
            available = state.CachedAvailable;
            topRightLabel = state.CachedTopRightLabel;
            return true;
        }
        /// <summary>
        /// A command with no comp or no wearer is unusable and gets the generic disabled text;
        /// otherwise CanBeUsed decides and supplies the reason.
        /// </summary>
        private static bool IsUsable(Command_VerbOwner command, out string reason)
        {
            var comp = GetComp(command);
            if (comp?.Wearer == null)
            {
                reason = "DisabledCommand".Translate();
                return false;
            }
            if (!comp.CanBeUsed(out reason)) return false;
            return true;
        }
        /// <summary>
        /// If the targeter is already targeting with a verb that has the same verbProps and a pawn
        /// caster, that pawn is added as an extra targeting pawn instead of starting a new session.
        /// </summary>
        private static void StartCast(Command_VerbOwner command)
        {
            if (command == null) return;

            var targeter = Find.Targeter;
            var verb = command.verb;
            if (verb.CasterIsPawn && targeter.targetingSource != null && targeter.targetingSource.GetVerb.verbProps == verb.verbProps)
            {
                Pawn pawn = verb.CasterPawn;
                if (!targeter.IsPawnTargeting(pawn)) targeter.targetingSourceAdditionalPawns.Add(pawn);
                return;
            }
            Find.Targeter.BeginTargeting(verb, null, false, null, null, command.requiresAvailableVerb);
        }
        /// <summary>
        /// Returns false early for a null verb, an invalid target, an unavailable verb, or a target
        /// it cannot hit. It then tries a direct cast and, if that returns false or throws, a
        /// forced-target order; an exception from the order gives false.
        /// </summary>
        private static bool TryCastAll(Verb verb, LocalTargetInfo target)
        {
            if (verb == null || !target.IsValid) return false;
            if (!verb.Available()) return false;
            if (!verb.CanHitTarget(target)) return false;
            try
            {
                if (verb.TryStartCastOn(target, false, true, false, false)) return true;
            }
            catch
            {
            }
            try
            {
                verb.OrderForceTarget(target);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true when there are too few candidates or too few listable pawns for a menu.
        /// Otherwise it opens a float menu of pawn rows, plus a cast-all row when enough are
        /// usable, and returns false.
        /// </summary>
        internal static bool ProcessInputMultiCaster(Command_VerbOwner command, Event ev)
        {
            var state = CleanCommandBarState.VerbOwnerStates.GetOrCreateValue(command);
            var candidates = GetCandidates(command, state);
            // With only one candidate, nothing plays and no menu is built.
            if (candidates.Count <= 1) return true;
            command.CurActivateSound?.PlayOneShotOnCamera();
            SoundDefOf.Tick_Tiny.PlayOneShotOnCamera();
            var entries = ScratchMenuEntries;
            entries.Clear();
            int usableCount = 0;
            for (int i = 0; i < candidates.Count; i++)
            {
                var c = candidates[i];
                if (c == null) continue;
                var comp = GetComp(c);
                var pawn = comp?.Wearer;
                // Candidates whose comp or wearer is missing are left out of the menu rather than
                // listed as unusable.
                if (comp == null || pawn == null) continue;
                bool ok = IsUsable(c, out string reason);
                if (ok) usableCount++;
                entries.Add(new MenuEntry
                {
                    Command = c,
                    Unusable = !ok,
                    Reason = reason,
                    PawnName = pawn.Name?.ToStringShort ?? pawn.LabelShortCap
                });
            }
            // The click sounds have already played by this point, but with one remaining row no
            // menu opens.
            if (entries.Count <= 1) return true;
            var options = new List<FloatMenuOption>(entries.Count + 1);
            GetComp(command);
            // The cast-all row appears only with at least two usable rows, and its label shows
            // their count.
            if (usableCount > 1)
            {
                options.Add(new FloatMenuOption(
                    "CleanCommandBar.CastAll".Translate() + $": {usableCount}",
                    delegate
                    {
                        // This delegate runs after the sort below, so the first usable row is the
                        // usable pawn whose name comes first in ordinal order.
                        MenuEntry first = default;
                        for (int i = 0; i < entries.Count; i++)
                        {
                            if (entries[i].Unusable) continue;
                            first = entries[i];
                            break;
                        }
                        if (first.Command == null) return;

                        // Non-targetable verbs are cast by each usable pawn on its own caster.
                        // Targetable ones start targeting with the first command and let the
                        // wrapped finish action fan out to the rest.
                        if (!first.Command.verb.verbProps.targetable)
                        {
                            for (int i = 0; i < entries.Count; i++)
                            {
                                var it = entries[i];
                                if (it.Unusable) continue;
                                it.Command.verb.TryStartCastOn(it.Command.verb.Caster, false, true, false, false);
                            }
                            return;
                        }
                        StartCast(first.Command);
                        var targeter = Find.Targeter;
                        // The targeter's finish action is wrapped: the original runs first, then,
                        // when targeting ended with a left click, every other usable pawn casts on
                        // the target under the mouse.
                        var originalAction = Reflected.ActionWhenFinishedRef(targeter);
                        Reflected.ActionWhenFinishedRef(targeter) = delegate
                        {
                            originalAction?.Invoke();
                            Event current = Event.current;
                            // Only a left mouse-down triggers the fan-out; any other way of ending
                            // the targeting runs just the original action.
                            if (current == null || current.type != EventType.MouseDown || current.button != 0) return;
                            // The target under the mouse is read through reflection with false as
                            // the argument, after the original action has run.
                            var currentTarget = (LocalTargetInfo)Reflected.MI_CurrentTargetUnderMouse.Invoke(targeter, new object[] { false });
                            if (!currentTarget.IsValid) return;
                            for (int i = 0; i < entries.Count; i++)
                            {
                                var it = entries[i];
                                if (it.Unusable) continue;
                                // The first command is skipped because targeting was begun for it.
                                if (ReferenceEquals(it.Command, first.Command)) continue;
                                TryCastAll(it.Command.verb, currentTarget);
                            }
                        };
                    },
                    MenuOptionPriority.InitiateSocial));
            }
            // Usable rows come first, since false sorts before true, and then rows are ordered by
            // ordinal pawn name. For example, usable Bo, unusable Al and usable Ann sort as Ann,
            // Bo, Al.
            entries.Sort((x, y) =>
            {
                int usabilityOrder = x.Unusable.CompareTo(y.Unusable);
                return usabilityOrder != 0 ? usabilityOrder : string.CompareOrdinal(x.PawnName, y.PawnName);
            });
            for (int i = 0; i < entries.Count; i++)
            {
                var it = entries[i];
                var cmd = it.Command;
                // An unusable row shows its own reason, or the generic disabled text if it has
                // none; a usable row shows no reason.
                string reason = it.Unusable
                    ? (it.Reason.NullOrEmpty() ? "DisabledCommand".Translate().ToString() : it.Reason.CapitalizeFirst())
                    : string.Empty;
                // Charges are read only for usable rows.
                string charges = it.Unusable ? null : GetComp(cmd)?.GizmoExtraLabel;
                string chargesPart = charges.NullOrEmpty()
                    ? string.Empty
                    : (reason.NullOrEmpty() ? string.Empty : " | ") + $"{"Charges".Translate()}: {charges}";
                // The separator " - " is added only when a reason or a charges part follows the
                // pawn name.
                string label = it.PawnName + ((reason.NullOrEmpty() && chargesPart.NullOrEmpty()) ? string.Empty : " - ") + reason + chargesPart;
                if (it.Unusable)
                {
                    // Unusable rows get no action and only display their label.
                    options.Add(new FloatMenuOption(label, null, MenuOptionPriority.Default));
                    continue;
                }
                var captured = cmd;
                options.Add(new FloatMenuOption(label,
                    delegate
                    {
                        // Choosing a row clears the hover preview verb before starting the cast
                        // for that row's command.
                        FloatMenuHoverPreview.SetVerb(null);
                        StartCast(captured);
                    },
                    MenuOptionPriority.Default,
                    delegate(Rect _)
                    {
                        // Hovering a row hands that row's verb to FloatMenuHoverPreview.
                        FloatMenuHoverPreview.SetVerb(captured.verb);
                    }));
            }
            Find.WindowStack.Add(new FloatMenu(options));
            return false;
        }
    }
}
