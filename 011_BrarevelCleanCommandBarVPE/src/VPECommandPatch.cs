/*
 * Patches RimWorld's gizmo grid so ability commands from the VEF abilities framework, merged into
 * one button across several selected pawns, show a shared count and disabled state and open a
 * per-pawn caster menu when clicked. A transpiler injects a call into
 * GizmoGridDrawer.DrawGizmoGrid that hands each ability group to
 * VPE_AbilityCommandHelper.PrepareGroupUiState. That method computes, per group anchor (the first
 * command), how many distinct abilities exist and how many are usable, then copies the results
 * into every member's state. The TopRightLabel postfix and the ProcessInput prefix only read that
 * state, so preparation must run first. Until a command has been prepared, the label is left as is
 * and clicks act on the command's own ability.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;
using VEF.Abilities;
using VanillaPsycastsExpanded;
using Ability = VEF.Abilities.Ability;
using Command_Ability = VEF.Abilities.Command_Ability;

namespace Brarevel.CleanCommandBar.VPE
{
    [StaticConstructorOnStartup]
    public static class CleanCommandBar_Initializer
    {
        static CleanCommandBar_Initializer()
        {
            // PatchAll applies every [HarmonyPatch] class in this assembly under one Harmony id,
            // so both patch classes below are registered here.
            new Harmony("Brarevel.CleanCommandBar.VPE").PatchAll();
        }
    }

    [HarmonyPatch]
    internal static class Patch_GizmoGridDrawer_Transpiler_VPE
    {
        /// <summary>
        /// Reused for each group to avoid allocating; PrepareGroupUiState only reads it during the
        /// call and keeps the first element, not the list.
        /// </summary>
        private static readonly List<Command_Ability> ScratchVPE = new List<Command_Ability>(64);
        /// <summary>
        /// Must match the seven parameters of the wanted DrawGizmoGrid overload exactly, including
        /// the by-ref Gizmo; otherwise TargetMethod finds no method.
        /// </summary>
        private static readonly Type[] DrawGizmoGridSig = new Type[]
        {
            typeof(IEnumerable<Gizmo>), typeof(float), typeof(Gizmo).MakeByRefType(),
            typeof(Func<Gizmo, bool>), typeof(Func<Gizmo, bool>), typeof(Func<Gizmo, bool>), typeof(bool)
        };

        /// <summary>
        /// Returning false makes Harmony skip this whole patch class, so the transpiler never runs
        /// when either ability type cannot be resolved.
        /// </summary>
        [HarmonyPrepare]
        private static bool Prepare()
        {
            var vef = AccessTools.TypeByName("VEF.Abilities.Command_Ability");
            var vpe = AccessTools.TypeByName("VanillaPsycastsExpanded.Command_Ability_Psycast");
            bool ok = vef != null && vpe != null;
            if (!ok) Log.Warning("[CleanCommandBar/VPE] VEF/VPE types not found, skip VPE transpiler patch.");
            return ok;
        }

        [HarmonyTargetMethod]
        private static MethodBase TargetMethod()
            => AccessTools.Method(typeof(GizmoGridDrawer), "DrawGizmoGrid", DrawGizmoGridSig);

        /// <summary>
        /// Finds the first load of firstGizmos followed directly by a List&lt;Gizmo&gt;.Clear call,
        /// and inserts a load of gizmoGroups plus a call to the helper just before it. The helper
        /// therefore runs at that point in DrawGizmoGrid with gizmoGroups' current contents.
        /// </summary>
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            FieldInfo firstGizmos = AccessTools.Field(typeof(GizmoGridDrawer), "firstGizmos");
            FieldInfo gizmoGroups = AccessTools.Field(typeof(GizmoGridDrawer), "gizmoGroups");
            MethodInfo clearMethod = AccessTools.Method(typeof(List<Gizmo>), "Clear");
            MethodInfo helperMethod = AccessTools.Method(typeof(Patch_GizmoGridDrawer_Transpiler_VPE), nameof(OnVanillaGroupsBuilt_VPE));

            var matcher = new CodeMatcher(instructions)
                .MatchStartForward(
                    new CodeMatch(OpCodes.Ldsfld, firstGizmos),
                    new CodeMatch(OpCodes.Callvirt, clearMethod)
                );

            // Returning the untouched instructions keeps the vanilla drawing working when the
            // pattern is absent.
            if (!matcher.IsValid)
            {
                Log.Warning("[CleanCommandBar/VPE] DrawGizmoGrid transpiler injection point not found.");
                return instructions;
            }

            matcher.Insert(
                new CodeInstruction(OpCodes.Ldsfld, gizmoGroups),
                new CodeInstruction(OpCodes.Call, helperMethod)
            );

            return matcher.InstructionEnumeration();
        }

        /// <summary>
        /// Skips everything unless TimeThrottle.IsMultiSelectionActive(0.5f) is true. Only groups
        /// whose first gizmo is a Command_Ability are processed, and their Command_Ability members
        /// are copied into the scratch list. For example, a group [ca1, other, ca2] yields [ca1,
        /// ca2], while a group starting with a non-ability gizmo is skipped even if it contains
        /// abilities.
        /// </summary>
        private static void OnVanillaGroupsBuilt_VPE(List<List<Gizmo>> groups)
        {
            if (groups == null || groups.Count == 0 || !TimeThrottle.IsMultiSelectionActive(0.5f))
                return;

            // One timestamp is used for all groups in this pass, so every usability check compares
            // against the same moment.
            float nowSec = Time.realtimeSinceStartup;
            int groupCount = groups.Count;
            for (int i = 0; i < groupCount; i++)
            {
                var grp = groups[i];
                int gizmoCount = grp?.Count ?? 0;
                if (gizmoCount == 0 || !(grp[0] is Command_Ability))
                    continue;

                ScratchVPE.Clear();
                for (int x = 0; x < gizmoCount; x++)
                {
                    if (grp[x] is Command_Ability ca)
                        ScratchVPE.Add(ca);
                }

                if (ScratchVPE.Count > 0)
                    VPE_AbilityCommandHelper.PrepareGroupUiState(ScratchVPE, nowSec);
            }
        }
    }

    [HarmonyPatch]
    internal static class Patch_VPE
    {
        /// <summary>
        /// Clearing this flag means a click on a merged button reaches only the clicked command,
        /// whose ProcessInput prefix can then offer the caster menu instead of every pawn's command
        /// also processing the click.
        /// </summary>
        [HarmonyPatch(typeof(Command_Ability), MethodType.Constructor, new Type[] { typeof(Pawn), typeof(Ability) })]
        [HarmonyPostfix]
        private static void Postfix_Ctor(Command_Ability __instance)
        {
            __instance.alsoClickIfOtherInGroupClicked = false;
        }

        /// <summary>
        /// Shows the usable count only when the prepared group has more than one distinct ability.
        /// The cached label is preferred; if it is empty, the same text is rebuilt, for example
        /// "&lt;translated key&gt;:\n2 / 3" when two of three abilities are usable.
        /// </summary>
        [HarmonyPatch(typeof(Command_Ability_Psycast), nameof(Command_Ability_Psycast.TopRightLabel), MethodType.Getter)]
        [HarmonyPostfix]
        private static void Postfix_TopRightLabel(Command_Ability_Psycast __instance, ref string __result)
        {
            if (!TimeThrottle.IsMultiSelectionActive(0.5f))
                return;

            if (!VPE_AbilityCommandHelper.TryGetPreparedUiState(__instance, out int available, out int total, out string text))
                return;

            if (total > 1)
                __result = !text.NullOrEmpty() ? text : $"{"CleanCommandBar.CastableCount".Translate()}:\n{available} / {total}";
        }

        /// <summary>
        /// Returning false skips the original ProcessInput, which happens only when the helper has
        /// opened its caster menu.
        /// </summary>
        [HarmonyPatch(typeof(Command_Action), nameof(Command_Action.ProcessInput))]
        [HarmonyPrefix]
        private static bool Prefix_ProcessInput(Command_Action __instance, Event ev)
        {
            if (!TimeThrottle.IsMultiSelectionActive(0.5f))
                return true;

            if (__instance is Command_Ability command && !VPE_AbilityCommandHelper.ProcessInputMultiCaster(command, ev))
                return false;

            return true;
        }
    }

    /// <summary>
    /// Per-command and per-ability state is held in ConditionalWeakTables, so entries disappear
    /// once the gizmo or ability objects are garbage collected, and the tables never keep them
    /// alive.
    /// </summary>
    internal static class VPE_AbilityCommandHelper
    {
        private static readonly ConditionalWeakTable<Command_Ability, VPE_CommandAbility_State> VPEAbilityStates
            = new ConditionalWeakTable<Command_Ability, VPE_CommandAbility_State>();

        /// <summary>
        /// Caches IsEnabledForPawn results for one second per ability, because the label and
        /// disabled state are recomputed while the grid is drawn.
        /// </summary>
        private static readonly ConditionalWeakTable<Ability, AbilityUsableCacheEntry> AbilityUsableCache
            = new ConditionalWeakTable<Ability, AbilityUsableCacheEntry>();

        /// <summary>
        /// Gives direct write access to Gizmo's disabled field, which PrepareGroupUiState sets on
        /// each member command.
        /// </summary>
        private static readonly AccessTools.FieldRef<Gizmo, bool> DisabledRef =
            AccessTools.FieldRefAccess<Gizmo, bool>("disabled");

        /// <summary>
        /// Shared by each ProcessInputMultiCaster call and cleared at its start; the built menu
        /// options capture abilities, not these entries.
        /// </summary>
        private static readonly List<MenuEntry> ScratchMenuEntries = new List<MenuEntry>(32);

        /// <summary>
        /// Grouped is the anchor's published ability list that members hand out as click
        /// candidates. GroupedScratch and GroupedSet are rebuilt on each refresh to collect
        /// distinct abilities. GroupAnchor and GroupVersionSeen let a member check that the
        /// anchor's list still matches the version it was prepared with.
        /// </summary>
        internal sealed class VPE_CommandAbility_State
        {
            public readonly List<Ability> Grouped = new List<Ability>(8);
            public readonly List<Ability> Single = new List<Ability>(1);

            public readonly List<Ability> GroupedScratch = new List<Ability>(8);
            public readonly HashSet<Ability> GroupedSet = new HashSet<Ability>();

            public Command_Ability GroupAnchor;
            public int GroupVersion;
            public int GroupVersionSeen;
            public int LastSyncedHash;

            public int CachedTotal;
            public int CachedAvailable;
            public string CachedFirstReason;
            public string CachedTopRightLabel;

            public bool PreparedDisabled;
            public string PreparedDisabledReason;

            /// <summary>
            /// Passed by ref to TimeThrottle.ShouldRebuild, which decides from it whether this
            /// anchor recomputes its totals.
            /// </summary>
            public float NextRebuildAtSec = -1f;
        }

        private sealed class AbilityUsableCacheEntry
        {
            public bool Enabled;
            public string Reason;
            /// <summary>
            /// Starting below zero makes the first lookup miss, since realtimeSinceStartup is never
            /// negative.
            /// </summary>
            public float ExpiresAtSec = -1f;
        }

        private struct MenuEntry
        {
            public Ability Ability;
            public bool Unusable;
            public string Reason;
            public string PawnName;
        }

        /// <summary>
        /// Returns the stored result while nowSec is before the expiry; otherwise it calls
        /// IsEnabledForPawn and keeps the result for one second. For example, a check at 10.2 s is
        /// reused until 11.2 s. A null ability gives false with a null reason.
        /// </summary>
        private static bool GetIsEnabledCached(Ability ability, float nowSec, out string reason)
        {
            reason = null;
            if (ability == null) return false;

            var entry = AbilityUsableCache.GetOrCreateValue(ability);

            if (nowSec < entry.ExpiresAtSec)
            {
                reason = entry.Reason;
                return entry.Enabled;
            }

            bool enabled = ability.IsEnabledForPawn(out string r);
            entry.Enabled = enabled;
            entry.Reason = r;
            entry.ExpiresAtSec = nowSec + 1.0f;
            reason = r;
            return enabled;
        }

        /// <summary>
        /// Keeps Single holding exactly the command's own ability, or nothing when it has none, and
        /// reports whether the list changed.
        /// </summary>
        private static bool SyncSingleCandidate(Command_Ability command, VPE_CommandAbility_State state)
        {
            var ability = command?.ability;
            if (ability == null)
            {
                if (state.Single.Count == 0)
                    return false;
                state.Single.Clear();
                return true;
            }

            if (state.Single.Count == 1 && ReferenceEquals(state.Single[0], ability))
                return false;

            state.Single.Clear();
            state.Single.Add(ability);
            return true;
        }

        /// <summary>
        /// Uses the anchor's Grouped list only if this command was prepared against the anchor's
        /// current GroupVersion and that list has more than one ability. For example, if the anchor
        /// moved to version 4 while this command last saw 3, the command falls back to its own
        /// ability.
        /// </summary>
        internal static List<Ability> GetCandidates(Command_Ability command, VPE_CommandAbility_State state)
        {
            SyncSingleCandidate(command, state);

            var anchor = state.GroupAnchor;
            if (anchor != null &&
                VPEAbilityStates.TryGetValue(anchor, out var anchorState) &&
                state.GroupVersionSeen == anchorState.GroupVersion &&
                anchorState.Grouped.Count > 1)
            {
                return anchorState.Grouped;
            }

            return state.Single;
        }

        /// <summary>
        /// Copies the freshly collected scratch list into Grouped. It is only called when the
        /// group's identity hash changes, so the list handed out as candidates stays stable between
        /// membership changes.
        /// </summary>
        private static void SyncAnchorGroupedIfChanged(VPE_CommandAbility_State anchorState)
        {
            if (anchorState == null)
                return;

            var grouped = anchorState.Grouped;
            var scratch = anchorState.GroupedScratch;

            if (ReferenceEquals(grouped, scratch))
                return;

            grouped.Clear();
            int n = scratch.Count;
            if (grouped.Capacity < n)
                grouped.Capacity = n;
            for (int i = 0; i < n; i++)
                grouped.Add(scratch[i]);
        }

        /// <summary>
        /// The first command acts as the group's anchor. Totals are recomputed only when the
        /// throttle allows; otherwise the anchor's cached values are reused. In both cases the
        /// results are then pushed into every member's state and gizmo.
        /// </summary>
        internal static void PrepareGroupUiState(List<Command_Ability> group, float sec)
        {
            if (group == null || group.Count == 0)
                return;

            var anchor = group[0];
            if (anchor == null)
                return;

            var anchorState = VPEAbilityStates.GetOrCreateValue(anchor);

            bool rebuild = TimeThrottle.ShouldRebuild(ref anchorState.NextRebuildAtSec, 1f);

            int total = anchorState.CachedTotal;
            int available = anchorState.CachedAvailable;
            string firstReason = anchorState.CachedFirstReason;

            if (rebuild)
            {
                anchorState.GroupedScratch.Clear();
                anchorState.GroupedSet.Clear();
                int hash = 0;

                // A lone command counts as total 1, and its own disabled reason becomes the group
                // reason.
                if (group.Count == 1)
                {
                    var ability = anchor.ability;
                    if (ability != null)
                    {
                        anchorState.GroupedScratch.Add(ability);
                        hash = RuntimeHelpers.GetHashCode(ability);
                        total = 1;

                        bool ok = GetIsEnabledCached(ability, sec, out string r);
                        if (ok) { available = 1; firstReason = null; }
                        else { available = 0; firstReason = r; }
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
                    // Abilities are deduplicated by GroupedSet so a shared ability counts once,
                    // and the first non-empty reason among unusable ones is kept. For example,
                    // commands with A (usable), B (unusable, reason r) and A again give total 2,
                    // available 1 and reason r.
                    total = 0;
                    available = 0;
                    firstReason = null;
                    for (int i = 0; i < group.Count; i++)
                    {
                        if (!(group[i] is Command_Ability other))
                            continue;

                        var ability = other.ability;
                        if (ability == null)
                            continue;

                        if (anchorState.GroupedSet.Add(ability))
                        {
                            anchorState.GroupedScratch.Add(ability);
                            hash ^= RuntimeHelpers.GetHashCode(ability);
                            total++;

                            bool ok = GetIsEnabledCached(ability, sec, out string r);
                            if (ok)
                                available++;
                            else if (firstReason == null && !r.NullOrEmpty())
                                firstReason = r;
                        }
                    }

                    if (anchorState.GroupedScratch.Count == 0)
                    {
                        var ability = anchor.ability;
                        if (ability != null)
                        {
                            anchorState.GroupedScratch.Add(ability);
                            hash = RuntimeHelpers.GetHashCode(ability);
                            total = 1;

                            bool ok = GetIsEnabledCached(ability, sec, out string r);
                            if (ok) { available = 1; firstReason = null; }
                            else { available = 0; firstReason = r; }
                        }
                    }
                }

                anchorState.CachedTotal = total;
                anchorState.CachedAvailable = available;
                anchorState.CachedFirstReason = firstReason;
                // A count label is stored only for groups with more than one distinct ability;
                // single ones keep their normal label.
                anchorState.CachedTopRightLabel =
                    total > 1 ? $"{"CleanCommandBar.CastableCount".Translate()}:\n{available} / {total}" : null;

                // The hash XORs identity hash codes, so it ignores order: {A, B} and {B, A} both
                // give hA ^ hB. Only a change in membership republishes Grouped and bumps
                // GroupVersion, which makes members prepared against the old version fall back to
                // their own ability until they are prepared again.
                if (anchorState.LastSyncedHash != hash)
                {
                    SyncAnchorGroupedIfChanged(anchorState);
                    anchorState.LastSyncedHash = hash;
                    anchorState.GroupVersion++;
                }
            }

            // The group is disabled when no ability is usable, using the first collected reason or
            // the translated "DisabledCommand" text, with the first letter capitalized.
            bool disabled = available <= 0;
            string reason = !disabled
                ? null
                : ((firstReason ?? "DisabledCommand".Translate().ToString()).CapitalizeFirst());

            int groupVersion = anchorState.GroupVersion;

            // Every non-null member records the anchor and current version and copies the shared
            // numbers. The gizmo's disabled flag and reason are written only when they differ from
            // what this method last prepared for that command.
            for (int i = 0; i < group.Count; i++)
            {
                var cmd = group[i];
                if (cmd == null)
                    continue;

                var state = VPEAbilityStates.GetOrCreateValue(cmd);
                state.GroupAnchor = anchor;
                state.GroupVersionSeen = groupVersion;

                SyncSingleCandidate(cmd, state);

                state.CachedTotal = total;
                state.CachedAvailable = available;
                state.CachedFirstReason = firstReason;
                state.CachedTopRightLabel = anchorState.CachedTopRightLabel;

                bool disabledChanged = state.PreparedDisabled != disabled;
                bool reasonChanged = !string.Equals(state.PreparedDisabledReason, reason, StringComparison.Ordinal);

                state.PreparedDisabled = disabled;
                state.PreparedDisabledReason = reason;

                if (disabledChanged || reasonChanged)
                {
                    DisabledRef(cmd) = disabled;
                    cmd.disabledReason = reason;
                }
            }
        }

        /// <summary>
        /// Returns false for a command that was never prepared, which leaves the TopRightLabel
        /// result untouched.
        /// </summary>
        internal static bool TryGetPreparedUiState(Command_Ability command, out int available, out int total, out string topRightLabel)
        {
            available = 0;
            total = 0;
            topRightLabel = null;

            if (command == null)
                return false;

            if (!VPEAbilityStates.TryGetValue(command, out var state))
                return false;

            total = state.CachedTotal;
            available = state.CachedAvailable;
            topRightLabel = state.CachedTopRightLabel;

            return true;
        }

        /// <summary>
        /// An unusable ability shows its capitalized reason or the generic disabled text. A usable
        /// one shows the time left when its cooldown tick is ahead of the game tick; for example,
        /// cooldown 3000 at tick 2400 shows 600 ticks as a period. Otherwise the status is empty.
        /// </summary>
        private static string BuildStatusText(Ability ability, bool unusable, string reason)
        {
            if (unusable)
            {
                if (!reason.NullOrEmpty())
                    return reason.CapitalizeFirst();
                return "DisabledCommand".Translate().ToString();
            }

            if (ability != null)
            {
                int ticksLeft = ability.cooldown - Find.TickManager.TicksGame;
                if (ticksLeft > 0)
                    return $"{"StatsReport_Cooldown".Translate()}: {ticksLeft.ToStringTicksToPeriod()}";
            }

            return string.Empty;
        }

        /// <summary>
        /// Only psycasts with a pawn get extra text: the neural heat cost as a number and the
        /// psyfocus cost as a percent, each omitted when not above float.Epsilon and joined with "
        /// / ".
        /// </summary>
        private static string BuildExtraText(Ability ability)
        {
            if (ability?.def == null)
                return string.Empty;

            var pawn = ability.pawn;
            var psycastExt = ability.def.GetModExtension<AbilityExtension_Psycast>();
            if (psycastExt == null || pawn == null)
                return string.Empty;

            string text = string.Empty;

            float entropy = psycastExt.GetEntropyUsedByPawn(pawn);
            if (entropy > float.Epsilon)
            {
                text += $"{"NeuralHeatLetter".Translate()}: {entropy.ToString(CultureInfo.CurrentCulture)}";
            }

            float psyfocus = psycastExt.GetPsyfocusUsedByPawn(pawn);
            if (psyfocus > float.Epsilon)
            {
                if (!text.NullOrEmpty())
                    text += " / ";
                text += $"{"PsyfocusLetter".Translate()}: {psyfocus.ToStringPercent()}";
            }

            return text;
        }

        /// <summary>
        /// With at most one candidate, or at most one non-null ability, it returns true so the
        /// original ProcessInput runs. Otherwise it plays the activation sounds, lists each caster
        /// (usable first, then by pawn name in ordinal order), opens a float menu and returns
        /// false.
        /// </summary>
        internal static bool ProcessInputMultiCaster(Command_Ability command, Event ev)
        {
            var state = VPEAbilityStates.GetOrCreateValue(command);
            var toProcess = GetCandidates(command, state);

            if (toProcess.Count <= 1) return true;

            var activateSound = command.CurActivateSound;
            if (activateSound != null)
                activateSound.PlayOneShotOnCamera();
            SoundDefOf.Tick_Tiny.PlayOneShotOnCamera();

            var entries = ScratchMenuEntries;
            entries.Clear();

            for (int i = 0; i < toProcess.Count; i++)
            {
                var ability = toProcess[i];
                if (ability == null) continue;

                // The menu checks usability directly instead of using the one-second cache, so it
                // reflects the state at the moment of the click.
                bool unusable = !ability.IsEnabledForPawn(out string reason);

                string pawnName =
                    ability.pawn?.Name?.ToStringShort ??
                    ability.pawn?.LabelShortCap ??
                    "Unknown".Translate().ToString();

                entries.Add(new MenuEntry
                {
                    Ability = ability,
                    Unusable = unusable,
                    Reason = reason,
                    PawnName = pawnName
                });
            }

            if (entries.Count <= 1)
                return true;

            var floatMenuOptions = new List<FloatMenuOption>(entries.Count);

            // false sorts before true, so usable entries come first.
            entries.Sort((x, y) =>
            {
                int u = x.Unusable.CompareTo(y.Unusable);
                if (u != 0) return u;
                return string.CompareOrdinal(x.PawnName, y.PawnName);
            });

            for (int i = 0; i < entries.Count; i++)
            {
                var e = entries[i];
                var perAbility = e.Ability;

                string statusText = BuildStatusText(perAbility, e.Unusable, e.Reason);
                string extraText = e.Unusable ? string.Empty : BuildExtraText(perAbility);

                // Joins name, status and extra text with " - " and " | " only where parts exist.
                // For example, an empty status with extra text X gives "Name - X", and both parts
                // give "Name - Status | X".
                string prettyText =
                    e.PawnName +
                    (((statusText.NullOrEmpty() && extraText.NullOrEmpty()) ? string.Empty : " - ") + statusText) +
                    ((extraText.NullOrEmpty() ? string.Empty : (statusText.NullOrEmpty() ? string.Empty : " | ") + extraText));

                if (e.Unusable)
                {
                    // A null action makes the option show as disabled, so unusable casters are
                    // listed but cannot be chosen.
                    floatMenuOptions.Add(new FloatMenuOption(
                        prettyText, null,
                        MenuOptionPriority.Low,
                        null, null, 0f, null, null
                    ));
                }
                else
                {
                    // Choosing the option clears the hover preview and casts this pawn's ability;
                    // hovering previews the ability's verb when it has one.
                    var captured = perAbility;
                    floatMenuOptions.Add(new FloatMenuOption(
                        prettyText,
                        delegate
                        {
                            FloatMenuHoverPreview.SetVerb(null);
                            captured.DoAction();
                        },
                        MenuOptionPriority.Low,
                        delegate (Rect _)
                        {
                            Verb verb = captured.GetVerb;
                            if (verb != null)
                                FloatMenuHoverPreview.SetVerb(verb);
                        }
                    ));
                }
            }

            // Returning false signals the prefix to skip the original ProcessInput, because the
            // menu now handles the cast.
            Find.WindowStack.Add(new FloatMenu(floatMenuOptions));
            return false;
        }
    }
}
