/*
 * Keeps per-command UI state in ConditionalWeakTables, so each entry lives only as long as its
 * gizmo command and nothing has to remove it. AbilityCommandHelper creates and reads the ability
 * entries through GetOrCreateValue and TryGetValue.
 */
using RimWorld;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Brarevel.CleanCommandBar;

internal static class CleanCommandBarState
{
    internal static readonly ConditionalWeakTable<Command_Ability, CommandAbility_State> AbilityStates =
        new ConditionalWeakTable<Command_Ability, CommandAbility_State>();

    internal static readonly ConditionalWeakTable<Command_VerbOwner, CommandVerbOwner_State> VerbOwnerStates =
        new ConditionalWeakTable<Command_VerbOwner, CommandVerbOwner_State>();
}

/// <summary>
/// State for one ability command. As a group anchor, it owns the grouped list, the deduplication
/// set, the rebuild time and the cached counts. As a member, it records its anchor, the
/// GroupVersion it last saw and its own single-ability fallback list.
/// </summary>
internal sealed class CommandAbility_State
{
    public Command_Ability GroupAnchor;
    public int GroupVersion;
    public int GroupVersionSeen;
    public int LastSyncedHash;

    public int CachedTotal;

    public int CachedAvailable;

    public string CachedFirstReason;

    public string CachedTopRightLabel;

    public float NextRebuildAtSec = -1f;

    public readonly List<Ability> Grouped = new List<Ability>(8);

    public readonly List<Ability> Single = new List<Ability>(1);

    public readonly List<Ability> GroupedScratch = new List<Ability>(8);

    public readonly HashSet<Ability> GroupedSet = new HashSet<Ability>();

    public bool PreparedDisabled;

    public string PreparedDisabledReason;
}

/// <summary>
/// Same layout for verb-owner commands, holding commands where the ability state holds abilities.
/// </summary>
internal sealed class CommandVerbOwner_State
{
    public Command_VerbOwner GroupAnchor;
    public int GroupVersion;
    public int GroupVersionSeen;
    public int LastSyncedHash;

    public int CachedTotal;

    public int CachedAvailable;

    public string CachedFirstReason;

    public string CachedTopRightLabel;

    public float NextRebuildAtSec = -1f;

    public readonly List<Command_VerbOwner> Grouped = new List<Command_VerbOwner>(8);

    public readonly List<Command_VerbOwner> Single = new List<Command_VerbOwner>(1);

    public readonly List<Command_VerbOwner> GroupedScratch = new List<Command_VerbOwner>(8);

    public readonly HashSet<Command_VerbOwner> GroupedSet = new HashSet<Command_VerbOwner>();

    public bool PreparedDisabled;

    public string PreparedDisabledReason;
}
